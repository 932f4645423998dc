using System;
using UnityEngine;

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
/// Shows a field in the inspector only while its conditions (names of bool fields, properties or
/// methods of the same object) hold, combined with the operator; otherwise the field is hidden or
/// drawn disabled, as the action says.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true )]
public class ShowIfAttribute : PropertyAttribute
{
    public ActionOnConditionFail Action { get; private set; }
    public ConditionOperator Operator { get; private set; }
    public string[] Conditions { get; private set; }

    public ShowIfAttribute(ActionOnConditionFail action, ConditionOperator conditionOperator, params string[] conditions)
    {
        Action = action;
        Operator = conditionOperator;
        Conditions = conditions;
    }

    public ShowIfAttribute(ActionOnConditionFail action, string condition) : this(action, ConditionOperator.And, condition) { }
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
