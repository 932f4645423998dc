using System;

public enum ActionOnConditionFail
{
    DontDraw,
    JustDisable
}

public enum ConditionOperator
{
    And,
    Or
}

/// <summary>
/// AllowMultiple is false, so a field carries at most one of these markers.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true )]
public class HideIfAttribute : ShowIfAttribute
{
    public HideIfAttribute(ActionOnConditionFail action, ConditionOperator conditionOperator, params string[] conditions) : base(action, conditionOperator, conditions) { }
    /// <summary>
    /// A single condition chains with And; with one condition the operator choice makes no
    /// difference.
    /// </summary>
    public HideIfAttribute(ActionOnConditionFail action, string condition) : this(action, ConditionOperator.And, condition) { }
}
