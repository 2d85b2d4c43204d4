/*
 * Keeps one fence piece's model in step with the fences of the same type on the tiles next to it.
 * Initialize caches the corner and middle main parts and four connector parts, stored up, down,
 * left, right so each index matches a slot in FenceData.Conects and one of the Connected* fields.
 * SetFenceParts scans BuildingManager.BuildingDict for other buildings with the same Id, flags
 * which adjacent tiles hold one and decides IsCorner. ShowModelParts then turns the matching
 * children on. ClearData has to run before SetFenceParts, and Recover detaches the piece from its
 * neighbors before its data leaves GameDataManager.GameData.Fences.
 */
using JallaRio.Manager;
using UnityEngine;
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class FenceController : CommonDecorationController
    {
        /// <summary>
        /// Assigned by Initialize. Conects holds four 0/1 flags in up, down, left, right order, and
        /// IsCorner chooses which main part is visible.
        /// </summary>
        private FenceData _fenceData;

        /// <summary>
        /// Children under MainPart. After ChangeFenceMainData or ShowModelParts has run, exactly
        /// one of the two is active.
        /// </summary>
        private Transform _mainPartCorner;
        private Transform _mainPartMiddle;

        public BuildingProperty ConnectedFenceUp;
        public BuildingProperty ConnectedFenceDown;
        public BuildingProperty ConnectedFenceLeft;
        public BuildingProperty ConnectedFenceRight;

        /// <summary>
        /// Initialize fills this in up, down, left, right order, so entry i is the connector drawn
        /// when Conects[i] is 1.
        /// </summary>
        private List<Transform> _connectParts = new List<Transform>();

        public FenceData FenceData
        {
            get { return _fenceData; }
        }


        /// <summary>
        /// Must run before the other methods, because they dereference the cached transforms and
        /// _fenceData without null checks.
        /// </summary>
        public void Initialize(FenceData fenceData)
        {
            BuildingProperty = GetComponent<BuildingProperty>();
            _fenceData = fenceData;
            _mainPartCorner = transform.FindChild("MainPart/Corner");
            _mainPartMiddle = transform.FindChild("MainPart/Middle");
            var connectPartUp = transform.FindChild("MiddlePart/ConnectPartUp");
            _connectParts.Add(connectPartUp);
            var connectPartDown = transform.FindChild("MiddlePart/ConnectPartDown");
            _connectParts.Add(connectPartDown);
            var connectPartLeft = transform.FindChild("MiddlePart/ConnectPartLeft");
            _connectParts.Add(connectPartLeft);
            var connectPartRight = transform.FindChild("MiddlePart/ConnectPartRight");
            _connectParts.Add(connectPartRight);
        }
        //判断临近柵栏的位置，调用界面上已放置柵栏
        public void SetFenceParts()
        {
            //临近柵栏类
            Vector2 pos = BuildingProperty.TilePosition;
            List<BuildingProperty> neighborFence = new List<BuildingProperty>();

            foreach(KeyValuePair<string , BuildingProperty> buliding in BuildingManager.BuildingDict)
            {
                // Every other building with the same Id is a candidate neighbor. Comparing BGid
                // keeps this piece out of its own list.
                if (buliding.Value.Id.Equals(BuildingProperty.Id) && buliding.Value.BGid != BuildingProperty.BGid)
                {
                    neighborFence.Add(buliding.Value);
                }
            }
            // When no other fence of this type exists, the piece is a corner and IsCornerJudge is
            // skipped.
            if(neighborFence.Count < 1)
            {
                _fenceData.IsCorner = true;
                return ;
            }
            //临近柵栏的位置
            Vector2 posUp = pos + new Vector2(-1.0f,0);
            // Up and down move along x, left and right along y. For a fence at (3,5) the checks
            // are up (2,5), down (4,5), left (3,4) and right (3,6).
            Vector2 posDown = pos + new Vector2(1.0f, 0);
            Vector2 posLeft = pos + new Vector2(0, -1.0f);
            Vector2 posRight = pos + new Vector2(0, 1.0f);
            //查询临界柵栏的位置是否存在
            for (int i = 0; i < neighborFence.Count; i++)
            {
                // A match sets its flag and records the neighbor. Flags are only raised here and
                // never lowered, so ClearData must come first for a fresh result.
                if(neighborFence[i].TilePosition == posUp)
                {
                    _fenceData.Conects[0] = 1;
                    ConnectedFenceUp = neighborFence[i];
                }
                else if (neighborFence[i].TilePosition == posDown)
                {
                    _fenceData.Conects[1] = 1;
                    ConnectedFenceDown = neighborFence[i];
                }
                else if (neighborFence[i].TilePosition == posLeft)
                {
                    _fenceData.Conects[2] = 1;
                    ConnectedFenceLeft = neighborFence[i];
                }
                else if (neighborFence[i].TilePosition == posRight)
                {
                    _fenceData.Conects[3] = 1;
                    ConnectedFenceRight = neighborFence[i];
                }
            }
            IsCornerJudge();
        }

        /// <summary>
        /// The piece counts as straight only when exactly up+down or exactly left+right are
        /// connected. {1,1,0,0} gives a middle piece, while {1,0,1,0}, {1,1,1,0} and {0,0,0,0} all
        /// give a corner.
        /// </summary>
        private void IsCornerJudge()
        {
            if (_fenceData.Conects[0] == 1 && _fenceData.Conects[1] == 1 && _fenceData.Conects[2] == 0 && _fenceData.Conects[3] == 0)
            {
                _fenceData.IsCorner = false;
            }
            else if (_fenceData.Conects[0] == 0 && _fenceData.Conects[1] == 0 && _fenceData.Conects[2] == 1 && _fenceData.Conects[3] == 1)
            {
                _fenceData.IsCorner = false;
            }
            else 
            {
                _fenceData.IsCorner = true;
            }
        }
        /// <summary>
        /// Uses the neighbor links recorded by this piece's last SetFenceParts and recomputes each
        /// neighbor from scratch (clear, scan, draw). Every linked building must carry a
        /// FenceController.
        /// </summary>
        public void RefreshConnectedFenceData()
        {
            if (ConnectedFenceUp != null)
            {
                ConnectedFenceUp.GetComponent<FenceController>().ClearData();
                ConnectedFenceUp.GetComponent<FenceController>().SetFenceParts();
                ConnectedFenceUp.GetComponent<FenceController>().ShowModelParts();
            }
            if (ConnectedFenceDown != null)
            {
                ConnectedFenceDown.GetComponent<FenceController>().ClearData();
                ConnectedFenceDown.GetComponent<FenceController>().SetFenceParts();
                ConnectedFenceDown.GetComponent<FenceController>().ShowModelParts();
            }
            if(ConnectedFenceLeft != null)
            {
                ConnectedFenceLeft.GetComponent<FenceController>().ClearData();
                ConnectedFenceLeft.GetComponent<FenceController>().SetFenceParts();
                ConnectedFenceLeft.GetComponent<FenceController>().ShowModelParts();
            }
            if (ConnectedFenceRight != null)
            {
                ConnectedFenceRight.GetComponent<FenceController>().ClearData();
                ConnectedFenceRight.GetComponent<FenceController>().SetFenceParts();
                ConnectedFenceRight.GetComponent<FenceController>().ShowModelParts();
            }
        }


        /// <summary>
        /// index follows the Conects order: 0 up, 1 down, 2 left, 3 right. Setting one slot can
        /// change the corner decision, so both the connector and the main part are refreshed.
        /// </summary>
        public void ChangeFenceData(int index, bool show)
        {
            if (show)
            {
                _fenceData.Conects[index] = 1;
                _connectParts[index].gameObject.SetActive(true);
            }
            else
            {
                _fenceData.Conects[index] = 0;
                _connectParts[index].gameObject.SetActive(false);
            }

            IsCornerJudge();
            ChangeFenceMainData();

        }

        public void ChangeFenceMainData()
        {
            if (_fenceData.IsCorner)
            {
                _mainPartCorner.gameObject.SetActive(true);
                _mainPartMiddle.gameObject.SetActive(false);
            }
            else
            {
                _mainPartCorner.gameObject.SetActive(false);
                _mainPartMiddle.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The scan runs first so the current neighbors are known. This piece's own flags and
        /// connectors are then cleared.
        /// </summary>
        public void HideMiddleParts()
        {
            ClearData();
            SetFenceParts();
            for (int i = 0; i < _fenceData.Conects.Length; i++)
            {
                _fenceData.Conects[i] = 0;
                _connectParts[i].gameObject.SetActive(false);
            }
            if ((ConnectedFenceUp!=null))
            {
                // Each neighbor hides the connector that points back here: the upper one clears
                // slot 1 (down), the lower one slot 0 (up), the left one slot 3 (right) and the
                // right one slot 2 (left).
                ConnectedFenceUp.GetComponent<FenceController>().ChangeFenceData(1, false);
            }
            if ((ConnectedFenceDown!=null))
            {
                ConnectedFenceDown.GetComponent<FenceController>().ChangeFenceData(0, false);
            }
            if ((ConnectedFenceLeft!=null))
            {
                ConnectedFenceLeft.GetComponent<FenceController>().ChangeFenceData(3, false);
            }
            if ((ConnectedFenceRight!=null))
            {
                ConnectedFenceRight.GetComponent<FenceController>().ChangeFenceData(2, false);
            }
            // Clears the neighbor links and flags again, so nothing on this piece still refers to
            // a neighbor.
            ClearData();
        }


        /// <summary>
        /// Redraws everything from _fenceData alone and reads no neighbors. It reflects whatever
        /// the last SetFenceParts or ChangeFenceData left.
        /// </summary>
        public void ShowModelParts()
        {
            if (_fenceData.IsCorner)
            {
                _mainPartCorner.gameObject.SetActive(true);
                _mainPartMiddle.gameObject.SetActive(false);
                
            }
            else
            {
                _mainPartCorner.gameObject.SetActive(false);
                _mainPartMiddle.gameObject.SetActive(true);
            }
            for (int i = 0; i < _fenceData.Conects.Length; i++)
            {
                _connectParts[i].gameObject.SetActive(_fenceData.Conects[i] == 1);
            }
        }


        /// <summary>
        /// HideMiddleParts still needs _fenceData, so it runs before the data is removed from the
        /// saved fence list.
        /// </summary>
        public override void Recover()
        {
            Debugger.Debug("I am fence");
            HideMiddleParts();
            GameDataManager.GameData.Fences.Remove(_fenceData);
            base.Recover();
        }

        /// <summary>
        /// Checks _fenceData for null, so it can run before Initialize has assigned data.
        /// Afterwards every Conects slot is 0.
        /// </summary>
        public void ClearData()
        {
            ConnectedFenceUp = null;
            ConnectedFenceDown = null;
            ConnectedFenceLeft = null;
            ConnectedFenceRight = null;
            if (_fenceData != null)
            {
                for (int i = 0; i < _fenceData.Conects.Length; i++)
                {
                    _fenceData.Conects[i] = 0;
                }
            }
        }

       
    }
}
