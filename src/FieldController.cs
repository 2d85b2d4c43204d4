/*
 * Runs one farm plot: sowing a crop, deriving its growth stage from server time, swapping in the
 * model for that stage, and harvesting it. Sow builds or restores a CropData record and compares
 * elapsed time with the configured growth time to set State. It then calls MatchState to load the
 * stage model and starts the UpdateState coroutine, which re-checks the stage once a second.
 * Select opens a different menu for each State, SpeedUp moves the completion time to now, and
 * Harvest clears the saved crop while HarvestAnimator plays. Start reads the BuildingProperty
 * whose ids Sow by id, Select and Harvest use, so it must run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using UUNI.Utilities;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using JallaRio.Controllers;


public class FieldController : MonoBehaviour 
{
	#region public 属性

	public ParticleSystem HarvestParticlePrefab;
	/// <summary>
	/// 作物成熟所需的总时间
	/// </summary>
	[HideInInspector]
	public float Time;

	/// <summary>
	/// 作物状态: 0 无作物, 1 播种-成长0.5, 2 成长0.5 成熟, 3 成熟, 4 收获中
	/// </summary>
	[HideInInspector]
	public int State;

	/// <summary>
	/// 作物类型
	/// </summary>
	[HideInInspector]
	public int CropId;

	/// <summary>
	/// 经过时间
	/// </summary>
	[HideInInspector]
	public float ElapsedTime {
	    // Seconds from the crop's sowing time to the login server time, but only once the guide is
	    // over. During the guide, or with no crop, it is 0, so a crop whose completion time has
	    // not passed stays at stage 1.
	    get {
            if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver)
	           return _cropData == null ? 0: (float)GameDataManager.LoginServerTime.Subtract(_cropData.STime).TotalSeconds;
            return 0;
	    }
	}

	#endregion

	private BuildingProperty _bp;
	private GameObject _crop;
	/// <summary>
	/// Saved record of the crop now planted; null while the plot is empty or after a harvest.
	/// </summary>
	private CropData _cropData;

	/// <summary>
	/// 种植作物
	/// </summary>
	/// <param name="cropId">Crop type id.</param>
	public void Sow(int cropId)
	{
	    // The growth duration comes from the goods config entry for this crop id, and the
	    // completion time is the current server time plus that many seconds.
	    Time = ConfigModel.GoodsConfigs[cropId].Time;
		_cropData = new CropData {
			Id = cropId,
			BGid = _bp.BGid,
            STime = GameDataManager.LoginServerTime,
            CTime = GameDataManager.LoginServerTime.AddSeconds(Time),
		};
	    Sow(_cropData, true);
	}

	public void Sow(CropData cropData, bool save = true)
	{
		_cropData = cropData;

		CropId = cropData.Id;

		// A completion time already in the past, such as a restored crop that finished while away,
		// goes straight to mature.
		if (_cropData.CTime < GameDataManager.LoginServerTime)
		{
			State = 3;
		}
		else
		{
			Time = ConfigModel.GoodsConfigs[CropId].Time;
			float elapsed = ElapsedTime;
			// Example: with Time 60, 20 elapsed seconds gives stage 1, 45 gives stage 2, and 60 or
			// more gives stage 3.
			if (elapsed < Time * 0.5f)
			{
				State = 1;	//播种-成长0.5
			}
			else if (elapsed < Time)
			{
				State = 2;	//成长0.5 成熟
			}
			else
			{
				State = 3;
			}
		}

		MatchState();

		// Zero elapsed time marks a fresh sowing (or the guide still running), so the sowing sound
		// and grow component are added then and not when a growing crop is restored.
		if (ElapsedTime.Equals(0))
		{
			AudioManager.PlayOnShoot("bozhong", 1f);

            _crop.AddComponent<CropGrow>();
		}

		// Started by name so that Harvest can stop it with the same string.
		StartCoroutine("UpdateState");

		if (save)
		{
            // Keyed by the plot's BGid, so sowing a plot again overwrites its earlier entry.
            GameDataManager.GameData.Crops[cropData.BGid] = cropData;
		}
	}
	public void Select()
	{
		AudioManager.PlayOnShoot("dianzuowu", 1f);

		// State 0 offers crops to sow and 3 offers the harvest tools. State 4 ignores the tap
		// while harvesting, and the growing states 1 and 2 show the progress bar with speed-up.
		switch (State)
		{
		case 0:
			SectorMenuController.ShowCropIcon(_bp.Id);
			break;
		case 3:
			SectorMenuController.ShowToolsMenu(_bp.Id);
			break;
		case 4:
			break;
		default:
			SectorMenuController.Hide(false);
			SectorMenuController.ShowProgressBar(Time, ElapsedTime, _bp.Id, CropId, SpeedUpType.Product);
			break;
		}
	}

	/// <summary>
	/// 立即完成作物成熟--钻石加速
	/// </summary>
	public void SpeedUp()
	{
		if(_cropData == null)
		{
			return;
		}
		//持久化作物时间
        _cropData.CTime = GameDataManager.LoginServerTime;

		// Setting State 3 before MatchState swaps in the mature model at once, and UpdateState
		// skips state 3, so the crop is not moved back.
		State = 3;
		MatchState();
	}

	/// <summary>
	/// 当作物的状态为成熟的时候:收获当前位置作物,返回作物类型id,失败返回-1
	/// </summary>
	/// <returns>The harvest.</returns>
	public int Harvest()
	{
		if (State == 3)
		{
			AudioManager.PlayOnShoot("shouzuowu", 1f);

			// Turning the component off does not stop coroutines, so HarvestAnimator still runs to
			// the end.
			enabled = false;
			StartCoroutine(HarvestAnimator());

			_cropData = null;
			GameDataManager.GameData.Crops.Remove(_bp.BGid);

			// CropId is not cleared, so the id returned below is still the harvested crop's.
			StopCoroutine("UpdateState");

			return CropId;
		}
		return -1;
	}

	private IEnumerator HarvestAnimator()
	{
		// State 4 makes Select ignore taps until the animation sets the plot back to 0.
		State = 4;
		if (_crop != null)
		{
			Destroy(_crop);
		}

        // Crops whose config level is 20 or more load from the level20 bundle folder, all others
        // from level1.
        int open = ConfigModel.GoodsConfigs[CropId].Level >= 20 ? 20 : 1; 

	    _crop = PrefabManager.AbInstantiate<GameObject>(string.Format("level{0}/cropsprefabs/crop_{1}", open, CropId),
	        "crop_" + CropId + "_" + State,
	        "CropsPrefabs/crop_" + CropId + "_" + State);

        _crop.transform.SetParent(transform, false);

		// The particle effect takes the crop's own material from the dynamaterials bundle and is
		// removed after 0.8 s. The harvest model follows 0.7 s later, 1.5 s in total.
		ParticleSystem p = Instantiate(HarvestParticlePrefab) as ParticleSystem;
		p.transform.SetParent(transform, false);

        Renderer ren = p.GetComponent<Renderer>();
        ren.sharedMaterial = PrefabManager.AbInstantiate<Material>("dynamaterials", "crop_" + CropId,
	        "Materials/HervestCrop/crop_" + CropId);

		yield return new WaitForSeconds(0.8f);
		Destroy(p.gameObject);
		yield return new WaitForSeconds(0.7f);
		Destroy(_crop);

		// Only now does the plot count as empty again for Select.
		State = 0;
	}
		
		void Start()
		{
		_bp = GetComponent<BuildingProperty>();
		}
		
	private IEnumerator UpdateState()
	{
		while (true)
		{
            yield return new WaitForSeconds(1f);
			// Empty and mature plots are left alone; only growing crops are re-staged on each
			// one-second tick.
			if (State == 0 || State == 3) continue;
		    float elapsed = ElapsedTime;
		    if (elapsed < Time*0.5f)
		    {
		        State = 1; //播种-成长0.5
		    }
		    else if (elapsed < Time)
		    {
		        State = 2; //成长0.5 成熟
		    }
		    else
		    {
		        State = 3;
		    }

		    MatchState();
		}
	}

	private void MatchState()
	{
		// The name crop_{id}_{state} works as a key: if the current model already has it, nothing
		// is reloaded. The name is set explicitly below so that this check matches on later calls.
		string newCropName = string.Format("crop_{0}_{1}", _cropData.Id, State);
		if (_crop != null)
		{
			if (_crop.name == newCropName) return;
			Destroy(_crop);
		}

	    int open = ConfigModel.GoodsConfigs[CropId].Level >= 20 ? 20 : 1; 
        _crop = PrefabManager.AbInstantiate<GameObject>(string.Format("level{0}/cropsprefabs/crop_{1}", open, CropId),
	        "crop_" + CropId + "_" + State,
	        "CropsPrefabs/crop_" + CropId + "_" + State);
        _crop.name = newCropName;
		_crop.transform.SetParent(transform, false);
	    _crop.transform.localPosition = Vector3.zero;
	}
}
