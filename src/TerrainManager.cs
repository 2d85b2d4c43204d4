/*
 * Plays a short click particle effect matched to the terrain texture under a world point. Awake
 * stores the instance in the static Init. Click finds the dominant splat layer through
 * GetMainTexture and GetTextureMix, then plays effect 0 for "Ground Sand" and effect 2 for
 * anything else. PlayParticle keeps one cached instance per index in PSList and spawns a throwaway
 * copy while the cached one is still playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TerrainManager : MonoBehaviour {

	public static TerrainManager Init;
	/// <summary>
	/// Click uses indices 0 and 2, so the array needs at least three entries.
	/// </summary>
	public ParticleSystem[] ClickEffectPrefab;
	public Dictionary<int, ParticleSystem> PSList = new Dictionary<int, ParticleSystem> ();

	void Awake ()
	{
		Init = this;
	}

	public void PlayParticle (int index, Vector3 worldPos)
	{
		if (PSList.ContainsKey (index)) {
			// The cached instance stays active for its 0.5 s run, so rapid clicks get extra copies
			// that destroy themselves.
			if (PSList [index].gameObject.activeSelf) {
				ParticleSystem ps = Instantiate (ClickEffectPrefab [index]) as ParticleSystem;
				ps.transform.SetParent (this.transform, false);
				StartCoroutine (Play (ps, worldPos, true));
			} else {
				StartCoroutine (Play (PSList [index], worldPos, false));
			}
		} else {
			ParticleSystem ps = Instantiate (ClickEffectPrefab [index]) as ParticleSystem;
			ps.transform.SetParent (this.transform, false);
			PSList.Add (index, ps);
			StartCoroutine (Play (ps, worldPos, false));
		}

	}

	IEnumerator Play (ParticleSystem ps, Vector3 posi, bool destroy)
	{
		ps.gameObject.SetActive (true);
		ps.Play ();
		ps.transform.position = posi;
		yield return new WaitForSeconds (0.5f);
		if (destroy) {
			Destroy (ps.gameObject);
		} else {
			ps.Stop ();
			ps.gameObject.SetActive (false);
		}
	}

	public void Click (Vector3 worldPos)
	{
		Terrain terrain = Terrain.activeTerrain;
		TerrainData terrainData = terrain.terrainData;
		SplatPrototype[] textures = terrainData.splatPrototypes;
		int index = GetMainTexture (worldPos);
		// A layer index past the splat list, or a layer with no texture, plays nothing.
		if (textures.Length > index && textures [index].texture != null) {
			switch (textures [index].texture.name) {
			case "Ground Sand":
				PlayParticle (0, worldPos);
				break;
			default :
				PlayParticle (2, worldPos);
				break;
			}
		}
	}

	/// <summary>
	/// 获得地形响应位置的混合纹理信息
	/// </summary>
	/// <returns>The texture mix.</returns>
	/// <param name="worldPos">World position</param>
	public static float[] GetTextureMix (Vector3 worldPos)
	{
		Terrain terrain = Terrain.activeTerrain;
		TerrainData terrainData = terrain.terrainData;
		Vector3 terrainPos = terrain.transform.position;
		// World XZ is mapped to an alphamap cell. For example, a terrain at x = 0, 100 units wide,
		// with a 512-cell alphamap maps x = 50 to cell 256.
		int mapX = (int)(((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
		int mapZ = (int)(((worldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
		float[,,] splatmapData = terrainData.GetAlphamaps (mapX, mapZ, 1, 1);
		// The third dimension's upper bound plus one is the number of texture layers.
		float[] cellMix = new float[splatmapData.GetUpperBound (2) + 1];
		for (int n = 0; n < cellMix.Length; n++) {
			cellMix [n] = splatmapData [0, 0, n];
		}
		return cellMix;
	}

	/// <summary>
	/// 获得地形响应位置的主要纹理编号
	/// </summary>
	/// <returns>The main texture.</returns>
	/// <param name="worldPos">World position</param>
	public static int GetMainTexture (Vector3 worldPos)
	{
		float[] mix = GetTextureMix (worldPos);
		// Ties keep the lowest index, and all-zero weights return 0.
		float maxMix = 0;
		int maxIndex = 0;
		for (int n = 0; n < mix.Length; n++) {
			if (mix [n] > maxMix) {
				maxIndex = n;
				maxMix = mix [n];
			}
		}
		return maxIndex;
	}
}
