using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When the request is a POST, we pass this to configure the form
/// </summary>
public class MelvotraWWWForm
{
	public string ActionName { get; private set; }

	public WWWForm Form { get; private set; } = new WWWForm();

	/// <summary>
	/// Kept only so Serialize can list the fields; a WWWForm cannot be read back.
	/// </summary>
	Dictionary<string, string> parameters = new Dictionary<string, string>();

	public MelvotraWWWForm()
	{

	}

	public MelvotraWWWForm(string action)
	{
		ActionName = action;
		//Serialization only support
		parameters.Add("action", action);
		Form.AddField("action", action);
	}

	public void AddField(string fieldName, int i)
	{
		AddField(fieldName, i.ToString());
	}

	/// <summary>
	/// By default true and false are sent as 1 and 0; literal mode sends True or False.
	/// </summary>
	public void AddField(string fieldName, bool state, bool isLiteral = false)
	{
		if (isLiteral)
		{
			AddField(fieldName, state.ToString(System.Globalization.CultureInfo.InvariantCulture));
			return;
		}
		AddField(fieldName, state ? "1" : "0");

	}

	/// <summary>
	/// Adds a field to the request
	/// </summary>
	/// <param name="fieldName">Field name.</param>
	/// <param name="value">Field value.</param>
	public void AddField(string fieldName, string value)
	{
		//Serialization
		parameters[fieldName] = value;

		Form.AddField(fieldName, value);
		// Adding an action field later also updates ActionName.
		if (fieldName == "action")
		{
			ActionName = value;
		}
	}

	public string Serialize()
	{
		var text = string.Empty;
		foreach (var item in parameters)
		{
			if (!string.IsNullOrEmpty(text))
				text += "\n";

			text += item.Key + ": " + item.Value;
		}

		return text;
	}
}
