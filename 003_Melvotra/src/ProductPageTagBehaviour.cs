/*
 * Shows one tag's value through a text wrapper and, on click, hands the stored pair back to the
 * details panel given in SetData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class ProductPageTagBehaviour : MonoBehaviour {

	public void SetData(KeyValuePair<string, string> data, ProductPageDetailsBigBehaviour productPageDetailsBig) {
		ProductPageDetailsBig = productPageDetailsBig;
		MyData = data;
		MyTextWrappingContainer.SetText(MyData.Value);
	}

	/// <summary>
	/// SetData must run first so that both the panel reference and the pair are set.
	/// </summary>
	public void OnClick() {
		ProductPageDetailsBig.OnTagClick(MyData);
	}


#pragma warning disable 649
	//Injected
	public ProductPageDetailsBigBehaviour ProductPageDetailsBig;
	public TextWrapperBehaviour MyTextWrappingContainer;

	//Data
	public KeyValuePair<string, string> MyData;
#pragma warning restore 649
}
