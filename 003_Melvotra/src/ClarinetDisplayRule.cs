/// <summary>
/// Plain data holders that pair two key codes, or three in the triple variant, with two lists of
/// integer results. Each constructor stores the given list references rather than copies, so later
/// changes to those lists show through the rule.
/// </summary>
public class ClarinetDisplayRule
{
  public int KeyCode0, KeyCode1;
  public System.Collections.Generic.List<int> Res0, Res1;

  public ClarinetDisplayRule(int kc0, int kc1, System.Collections.Generic.List<int> res0, System.Collections.Generic.List<int> res1)
  {
    KeyCode0 = kc0;

    KeyCode1 = kc1;

    Res0 = res0;

    Res1 = res1;
  }
}

/// <summary>
/// Same as the two-key rule, but with a third key code; it still carries only two result lists.
/// </summary>
public class ClarinetTripleDisplayRule
{
  public int KeyCode0, KeyCode1, KeyCode2;
  public System.Collections.Generic.List<int> Res0, Res1;

  public ClarinetTripleDisplayRule(int kc0, int kc1, int kc2, System.Collections.Generic.List<int> res0, System.Collections.Generic.List<int> res1)
  {
    KeyCode0 = kc0;

    KeyCode1 = kc1;

    KeyCode2 = kc2;

    Res0 = res0;

    Res1 = res1;
  }
}
