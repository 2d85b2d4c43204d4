/*
 * Holds a plain pair of values, an Int32 BuildingId and a Boolean Preload, with no behaviour of
 * its own.
 */
using System;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    class GoodsListBuildingId
    {
        public Int32 BuildingId;
        public Boolean Preload;
    }
}
