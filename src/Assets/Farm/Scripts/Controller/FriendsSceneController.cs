/*
 * Switches this scene's canvas, when one is present, to camera-space rendering on the game's main
 * camera, then runs the base start-up.
 */
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
	using JallaRio.Framework.Controller;

	public class FriendsSceneController : BaseSceneController
	{
	    protected override void Start()
	    {
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = Game.MainCamera;
            }
	        base.Start();
	    }
	}
}
