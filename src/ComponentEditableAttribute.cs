using System;
using UnityEngine;

/// <summary>
/// Attribute to tag on a component field, makes the field editable.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.Field)]
public class ComponentEditableAttribute : Attribute
{
}
