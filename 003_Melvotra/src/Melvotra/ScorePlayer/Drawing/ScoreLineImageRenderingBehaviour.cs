/*
 * Shows one score line's texture on the attached RawImage, loading it through ScoreStorage and
 * choosing the material by whether the texture is baked. DisplayLine records the texture's size
 * and aspect ratio for other code to read, and Reset destroys the held texture.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Storage;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Drawing
{
[RequireComponent(typeof(RawImage))]
public class ScoreLineImageRenderingBehaviour : MonoBehaviour
{
	#region Fields

	[SerializeField] private Material _bakedTextureMaterial;

	private RawImage  _rawImage;
	private Texture2D _texture2D;

	#endregion

	#region Properties

	public Vector2 TextureSize { get; private set; }
	public float TextureAspect { get; private set; }

	#endregion

	#region MonoBehaviour Implementation

	private void Awake() { _rawImage = GetComponent<RawImage>(); }

	#endregion

	#region Exposed Methods

	public void Reset()
	{
		if (_texture2D)
			DestroyImmediate(_texture2D);
	}

	public async UniTask DisplayLine(ScoreLineData scoreLineData, CancellationToken cancellationToken)
	{
		var (isBaked, texture) = await ScoreStorage.LoadScoreLineTexture(scoreLineData, cancellationToken);
		_texture2D         = texture;
		TextureSize        = new(_texture2D.width, _texture2D.height);
		// Width over height, so a 2048 by 256 texture gives 8.
		TextureAspect      = TextureSize.x / TextureSize.y;
		_rawImage.texture  = _texture2D;
		// A null material makes the RawImage use its default UI material.
		_rawImage.material = isBaked ? _bakedTextureMaterial : null;
	}

	#endregion
}
}
