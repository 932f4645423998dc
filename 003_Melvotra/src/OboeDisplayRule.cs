/// <summary>
/// Data holder pairing a previous key and a current key with one result list, stored by reference.
/// </summary>
public class OboeDisplayRule
{
  public int PrevKey, Key;
  public System.Collections.Generic.List<int> Res;

  public OboeDisplayRule(int prevKey, int key, System.Collections.Generic.List<int> res)
  {
    PrevKey = prevKey;

    Key = key;

    Res = res;
  }
}
