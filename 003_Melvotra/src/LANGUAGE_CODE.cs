#region eumns
//게임 언어 약어
public enum LANGUAGE_CODE {
	/// <summary>
	/// Numbered from 0 in this order, En 0 through Ko 8, so MAX is 9.
	/// </summary>
	En		,		//영어
	Fr		,		//프랑스어
	De		,		//독일어
	Ja		,		//일본어
	Zh		,		//중국어
	Es		,		//스페인어
	Pt		,		//포르투칼어
	It		,		//이탈리아어
	Ko		,		//한국어
	MAX		,		//최대 언어 개수
}
#endregion
