/*
 * Turns a country code into a flag sprite by loading raw image bytes from a Resources text asset.
 * Each sprite is kept in a static dictionary, so later calls for the same code reuse it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhocaFlags : MonoBehaviour
{
	
	static Dictionary<string, Sprite> countryFlagSprites = new Dictionary<string, Sprite>();

	public static Sprite GetCountryFlagSprite(string countryCode)
	{
		if(string.IsNullOrEmpty(countryCode)) {
			return null;
		}
		
		// Lowercasing lets "US" and "us" share one cache entry and one resource name.
		countryCode = countryCode.ToLower();
		
		if(countryFlagSprites.ContainsKey(countryCode)) {
			return countryFlagSprites[countryCode];
		}
		
		TextAsset textureFile = Resources.Load(countryCode) as TextAsset;
		
		// A missing resource is not cached, so each later call tries the load again.
		if(textureFile == null) {
			return null;
		}
		
		Texture2D countryFlag = new Texture2D(64, 44, TextureFormat.RGB24, false);
		
		countryFlag.name = "CountryFlag-" + countryCode;

		countryFlag.LoadImage(textureFile.bytes);		
		
		Sprite countryFlagSprite = Sprite.Create(countryFlag, new Rect(0.0f, 0.0f, 64f, 44f), new Vector2(0.5f, 0.5f), 250);
		
		countryFlagSprite.name = countryFlag.name;
		
		countryFlagSprites[countryCode] = countryFlagSprite;
		
		return countryFlagSprite;
	}
}
