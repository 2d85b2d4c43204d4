/*
 * Runs one animal inside a pen building: its feed, grow and harvest cycle, its random wandering
 * between pen tiles, and the per-frame timer that gives a fed animal a product. Initialize binds
 * the saved AnimalData and calls MatchState, which sets the animation and layer from the stored
 * state and start time. Feed moves Hunger to Full, Update counts ElapsedTime up to Timer and moves
 * Full to Product, and Harvest moves Product back to Hunger while adding goods and experience.
 * After feeding, harvesting or producing, the sibling animals under the same parent are scanned,
 * and SectorMenuController is told whether any has a product and whether any is hungry.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Interface;
using JallaRio.Manager;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    public class AnimalController : MonoBehaviour, ISelectable
    {
        public BuildingProperty PenBuildingProperty;

        public Vector2 InternalPosition;

        /// <summary>
        /// Timer is the product time from GoodsConfigs[ProductID]. ElapsedTime counts toward it,
        /// and reaching it triggers the Product state.
        /// </summary>
        public float Timer;
        public float ElapsedTime;

        public int AnimalID;
        public int ProductID;
        public int FodderID;

        public int Index;

        public AnimalAIManager AnimalAiManager;

        private AnimalData _data;

        private Animator _animator;

        private float _xMaxPosition;
        private float _xMinposition;
        private float _yMaxPosition;
        private float _yMinposition;

        private Vector3 _direction;

        private bool _isNew;
        private bool _isMoving;

        /// <summary>
        /// Seconds until the next wander move while the animal is Full. It is reset to 3 after a
        /// Removal pause or after producing, and to a random 12 to 20 after each move.
        /// </summary>
        private float _moveIntervalTime = 3f;
        private float _moveSpeed = 2f; //animal movement speed

        private Vector2 _localTilePosition; //animal location relative to the house
        private Vector2 _tilePosition; //animal location

        /// <summary>
        /// GetTilePostion fills this list. MoveNextPosition treats an empty list as the sign that
        /// the tiles have not been gathered yet.
        /// </summary>
        private readonly List<Vector2> _tilePositionArray = new List<Vector2>();

        private Vector2 _nextTilePosition;
        private Vector3 _nextWorldPosition;

        public AnimalState State
        {
            // Without bound data, the animal reports Hunger.
            get { return _data == null ? AnimalState.Hunger : _data.State; }
        }

        public Vector2 LocalTilePosition
        {
            get
            {
                // Each read recomputes both tile fields from the current world position, relative
                // to the pen's tile origin.
                _tilePosition = TileHelper.PositionToTile(transform.position);
                _localTilePosition = _tilePosition - PenBuildingProperty.TilePosition;

                return _localTilePosition;
            }
        }

        public Transform TForm { get; set; }

        public bool Selected { get; set; }

        private static AnimalController _selectedAnimal;

        public void Select()
        {
            Selected = true;
        }

        public void UnSelect()
        {
            Selected = false;
        }

        public void SpeedUp()
        {
            // Setting ElapsedTime equal to Timer lets the next Update produce, even during the
            // guide, because the guide reset is skipped when the two are equal.
            ElapsedTime = Timer;
        }

        /// <summary>
        /// Get current tile position and the selectable espace tiles
        /// </summary>
        public void GetTilePostion()
        {
            _tilePosition = TileHelper.PositionToTile(transform.position);
            _localTilePosition = _tilePosition - PenBuildingProperty.TilePosition;

            // Adds every (i, j) pair of the pen footprint, and each call appends them again.
            for (var i = 0; i < PenBuildingProperty.TileSizeX; i++)
            for (var j = 0; j < PenBuildingProperty.TileSizeY; j++)
            {
                _tilePositionArray.Add(new Vector2(i, j));
            }
        }

        public void SetDestination()
        {
            // Picks random tiles until one differs from both the current tile and the entry tile.
            // Both coordinates are drawn from TileSizeX, so the pen is treated as square.
            var banTilePosition = GetBanTilePosition(PenBuildingProperty.RotationY);

            while (true)
            {
                // RandomTilePosition adds 1 to max because the integer Random.Range excludes its
                // upper bound. This gives 0 to TileSizeX - 1 inclusive.
                var tilePosition = RandomTilePosition(0, PenBuildingProperty.TileSizeX - 1);

                if (tilePosition != _localTilePosition && tilePosition != banTilePosition)
                {
                    _nextTilePosition = tilePosition;
                    Debugger.Debug("NextTilePosition={0}", _nextTilePosition);

                    var tilePosition1 = tilePosition + PenBuildingProperty.TilePosition;

                    _nextWorldPosition = TileHelper.TileToPosition(tilePosition1, Point.one, false,
                        transform.position.y);

                    var tileMax = PenBuildingProperty.TileSizeX - 1;

                    // Target tiles on the pen edge are pushed inward: by 1.7 to 2.0 units when
                    // AnimalID is above 0, and by 1 to 1.5 otherwise. Example with TileSizeX 4:
                    // tile (0, 3) gets x +1.7..2.0 and z -2.0..-1.7, while an inner tile such as
                    // (1, 2) gets no offset.
                    if (AnimalID > 0)
                    {
                        var xOffset = 0f;
                        if (Mathf.Abs(_nextTilePosition.x) < 0.01f)
                        {
                            xOffset = UnityEngine.Random.Range(1.7f, 2.0f);
                        }
                        else if (Mathf.Abs(_nextTilePosition.x - tileMax) < 0.01f)
                        {
                            xOffset = UnityEngine.Random.Range(-2.0f, -1.7f);
                        }

                        var zOffset = 0f;
                        if (Mathf.Abs(_nextTilePosition.y) < 0.01f)
                        {
                            zOffset = UnityEngine.Random.Range(1.7f, 2.0f);
                        }
                        else if (Mathf.Abs(_nextTilePosition.y - tileMax) < 0.01f)
                        {
                            zOffset = UnityEngine.Random.Range(-2.0f, -1.7f);
                        }

                        _nextWorldPosition += new Vector3(xOffset, 0, zOffset);
                        // _direction is left unnormalized here so Rotate can face it;
                        // MoveNextPosition normalizes it afterwards.
                        _direction = _nextWorldPosition - transform.position;
                    }
                    else
                    {
                        var xOffset = 0f;
                        if (Mathf.Abs(_nextTilePosition.x) < 0.01f)
                        {
                            xOffset = UnityEngine.Random.Range(1f, 1.5f);
                        }
                        else if (Mathf.Abs(_nextTilePosition.x - tileMax) < 0.01f)
                        {
                            xOffset = UnityEngine.Random.Range(-1.5f, -1.0f);
                        }

                        var zOffset = 0f;
                        if (Mathf.Abs(_nextTilePosition.y) < 0.01f)
                        {
                            zOffset = UnityEngine.Random.Range(1f, 1.5f);
                        }
                        else if (Mathf.Abs(_nextTilePosition.y - tileMax) < 0.01f)
                        {
                            zOffset = UnityEngine.Random.Range(-1.5f, -1.0f);
                        }

                        _nextWorldPosition += new Vector3(xOffset, 0, zOffset);
                        _direction = _nextWorldPosition - transform.position;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// get the internal tile which the builiding's entry corsponding to
        /// we don't want animal to get through the entry
        /// </summary>
        public Vector2 GetBanTilePosition(int buildingRotationY)
        {
            int dirAngle;

            // C# modulo keeps the sign of a negative angle, so 360 is added. Example: -90 becomes
            // -90 + 360 = 270, which returns (banTile, 0). -360 becomes 0 + 360 = 360, which the
            // second check below catches.
            if (buildingRotationY >= 0)
                dirAngle = buildingRotationY % 360;
            else
                dirAngle = buildingRotationY % 360 + 360;
            var banTile = PenBuildingProperty.TileSizeX - 1;

            if (Mathf.Abs(dirAngle) < 0.1f || Mathf.Abs(dirAngle - 360) < 0.1f)
            {
                return Vector2.zero;
            }
            if (Mathf.Abs(dirAngle - 90) < 0.1f)
            {
                return new Vector2(0, banTile);
            }
            if (Mathf.Abs(dirAngle - 180) < 0.1f)
            {
                return new Vector2(banTile, banTile);
            }
            if (Mathf.Abs(dirAngle - 270) < 0.1f)
            {
                return new Vector2(banTile,0);
            }
            // Angles that are not a multiple of 90 return (5, 5).
            return new Vector2(5,5);
        }

        /// <summary>
        /// AI Algorithms
        /// </summary>
        public void RandomArrange()
        {
            // Picks a random internal tile from the shared AnimalAiManager list, skipping tiles
            // flagged HasAnimal and the entry tile. The chosen tile is then flagged, so animals
            // placed afterwards avoid it.
            var availableTiles = AnimalAiManager.InternalTiles.Count;

            var aavailableInternalTile = new InternalTile();

            var banTilePosition = GetBanTilePosition(PenBuildingProperty.RotationY);
            while (true)
            {
                var i = UnityEngine.Random.Range(0, availableTiles);
                if (AnimalAiManager.InternalTiles[i].HasAnimal ||
                    AnimalAiManager.InternalTiles[i].Position == banTilePosition)
                {
                    continue;
                }
                AnimalAiManager.InternalTiles[i].HasAnimal = true;
                aavailableInternalTile = AnimalAiManager.InternalTiles[i];
                break;
            }

            Debugger.Debug(aavailableInternalTile.Index.ToString());
            Debugger.Debug(aavailableInternalTile.Position.ToString());

            _nextTilePosition = aavailableInternalTile.Position;

            var tilePosition = _nextTilePosition + PenBuildingProperty.TilePosition;

            _nextWorldPosition = TileHelper.TileToPosition(tilePosition, Point.one, false, transform.position.y);

            var tileMax = PenBuildingProperty.TileSizeX - 1;

            // Uses the same inward edge offsets as SetDestination, except that animals with
            // AnimalID 0 or below use 1 to 1.7 here.
            if (AnimalID > 0)
            {
                var xOffset = 0f;
                if (Mathf.Abs(_nextTilePosition.x) < 0.01f)
                {
                    xOffset = UnityEngine.Random.Range(1.7f, 2.0f);
                }
                else if (Mathf.Abs(_nextTilePosition.x - tileMax) < 0.01f)
                {
                    xOffset = UnityEngine.Random.Range(-2.0f, -1.7f);
                }

                var zOffset = 0f;
                if (Mathf.Abs(_nextTilePosition.y) < 0.01f)
                {
                    zOffset = UnityEngine.Random.Range(1.7f, 2.0f);
                }
                else if (Mathf.Abs(_nextTilePosition.y - tileMax) < 0.01f)
                {
                    zOffset = UnityEngine.Random.Range(-2.0f, -1.7f);
                }

                _nextWorldPosition += new Vector3(xOffset, 0, zOffset);
                _direction = _nextWorldPosition - transform.position;
            }
            else
            {
                var xOffset = 0f;
                if (Mathf.Abs(_nextTilePosition.x) < 0.01f)
                {
                    xOffset = UnityEngine.Random.Range(1f, 1.7f);
                }
                else if (Mathf.Abs(_nextTilePosition.x - tileMax) < 0.01f)
                {
                    xOffset = UnityEngine.Random.Range(-1.7f, -1.0f);
                }

                var zOffset = 0f;
                if (Mathf.Abs(_nextTilePosition.y) < 0.01f)
                {
                    zOffset = UnityEngine.Random.Range(1f, 1.7f);
                }
                else if (Mathf.Abs(_nextTilePosition.y - tileMax) < 0.01f)
                {
                    zOffset = UnityEngine.Random.Range(-1.7f, -1.0f);
                }

                _nextWorldPosition += new Vector3(xOffset, 0, zOffset);
                _direction = _nextWorldPosition - transform.position;
            }
        }

        public void Rotate(Vector3 pos)
        {
            // Faces the move direction. Animals other than 2, 3 and 4 then get an extra -90 degree
            // yaw.
            transform.rotation = Quaternion.LookRotation(pos);
            if (AnimalID == 2 || AnimalID == 3 || AnimalID == 4)
            {
                return;
            }
            transform.eulerAngles += new Vector3(0f, -90f, 0f);
        }

        private Vector2 RandomTilePosition(int min, int max)
        {
            var xValue = UnityEngine.Random.Range(min, max + 1);
            var yValue = UnityEngine.Random.Range(min, max + 1);
            return new Vector2(xValue, yValue);
        }

        private Vector3 RandomPositionVector3(float min, float max)
        {
            var xValue = UnityEngine.Random.Range(min, max);
            var yValue = UnityEngine.Random.Range(min, max);
            return new Vector3(xValue, 0, yValue);
        }

        public void MoveNextPosition()
        {
            // Tile gathering runs only the first time. A destination is then chosen, and the
            // animal faces it before walking.
            if (_tilePositionArray.Count <= 0)
            {
                GetTilePostion();
            }

            SetDestination();

            Rotate(_direction);

            _animator.Play("Wander");

            // Normalizing after the rotation gives Update a unit direction, so the animal moves at
            // _moveSpeed units per second.
            _direction = _direction.normalized;
            _isMoving = true;
        }

        /// <summary>
        /// Places the animal on a free pen tile. Setting _isNew makes Update walk it there whatever
        /// its state, then call MatchState on arrival.
        /// </summary>
        public void Wander()
        {
            GetTilePostion();
            RandomArrange();
            Rotate(_direction);
            _direction = _direction.normalized;
            _animator.Play("Wander");
            _isNew = true;
        }

        public void Initialize(AnimalData data)
        {
            _data = data;
            _animator = GetComponent<Animator>();
            AnimalID = _data.Id;
            // ProductID must be set before Initialize runs, because the timer is read from its
            // goods config.
            Timer = ConfigModel.GoodsConfigs[ProductID].Time;
            // Seconds since the stored start time, measured against the login server time.
            ElapsedTime = (float) GameDataManager.LoginServerTime.Subtract(data.STime).TotalSeconds;
            MatchState();
        }

        /// <summary>
        /// Feed the animals.
        /// </summary>
        public void Feed(int feedId)
        {
            // The conditions are checked in order, so one fodder is removed only when the animal
            // is hungry and the item is its own fodder. A failed inventory change leaves the
            // animal hungry.
            if (_data.State == AnimalState.Hunger && feedId == FodderID && GameDataManager.ChangeInventory(feedId, -1, false, false))
            {
                FeedComplete();
            }
        }

        public void FeedComplete()
        {
            // The start time becomes the login server time, which Initialize and MatchState later
            // subtract to rebuild ElapsedTime.
            _data.STime = GameDataManager.LoginServerTime;
            _data.State = AnimalState.Full;
            ElapsedTime = 0;
            gameObject.layer = 12;
            _animator.Play("Idle");
            
            // Each scan stops at its first match, so the counts are only ever 0 or 1 and act as
            // flags for any product and any hungry animal in the pen. Every child of the parent
            // must carry an initialized AnimalController.
            var visiblecount = 0; //product count
            for (var i = 0; i < transform.parent.childCount; i++)
            {
                var tmp = transform.parent.GetChild(i).gameObject.GetComponent<AnimalController>();
                if (tmp._data.State == AnimalState.Product)
                {
                    visiblecount++;
                    break;
                }
            }
            var visiblecount1 = 0; //hungry count
            for (var i = 0; i < transform.parent.childCount; i++)
            {
                var tmp = transform.parent.GetChild(i).gameObject.GetComponent<AnimalController>();
                if (tmp._data.State == AnimalState.Hunger)
                {
                    visiblecount1++;
                    break;
                }
            }

            Assets.Farm.Scripts.Controller.SectorMenuController.AnimalPenIconRestriction(visiblecount > 0, visiblecount1 > 0);
            
        }

        /// <summary>
        /// Match animal state.
        /// </summary>
        public void MatchState()
        {
            // Saves the current local position and angle into the data before the state is
            // applied.
            _data.WPos = transform.localPosition;
            _data.Angle = transform.localEulerAngles;
            switch (_data.State)
            {
                case AnimalState.Hunger:
                    _animator.Play("Hungry");
                    gameObject.layer = 14;
                    break;
                case AnimalState.Product:
                    _animator.Play("Full");
                    gameObject.layer = 15;
                    break;
                case AnimalState.Full:
                    gameObject.layer = 12;
                    // A Full animal whose elapsed time already reaches Timer is moved to Product
                    // here. Example: with Timer 300, 420 seconds since STime gives Product, while
                    // 120 seconds gives Idle with ElapsedTime 120.
                    Timer = ConfigModel.GoodsConfigs[ProductID].Time;
                    var elapsedTime = (float) GameDataManager.LoginServerTime.Subtract(_data.STime).TotalSeconds;
                    if (elapsedTime < Timer)
                    {
                        ElapsedTime = elapsedTime;
                        _animator.Play("Idle");
                        break;
                    }
                    _data.State = AnimalState.Product;
                    gameObject.layer = 15;
                    _animator.Play("Full");
                    break;
            }
        }

        /// <summary>
        /// Harvest product from animal.
        /// </summary>
        public void Harvest()
        {
            if (_data.State != AnimalState.Product)
            {
                return;
            }
            // Harvest needs room for one more product. Otherwise a barn-full message is shown and
            // the state stays Product.
            if (GameDataManager.GetAvailableCapacity(ProductID) >= 1)
            {
                HarvestComplete();
                AchievementManager.AddGoods(ProductID, 1);
                AchievementManager.Add(AchievementId.GreatPasture, 1);
            }
            else
                MessageBox.Show(Language.LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
        }
        private void HarvestComplete()
        {
            _data.State = AnimalState.Hunger;
            // STime is set to DateTime.MaxValue while the animal is hungry; FeedComplete replaces
            // it.
            _data.STime = DateTime.MaxValue;
            _data.WPos = transform.localPosition;
            _data.Angle = transform.localEulerAngles;
            gameObject.layer = 14;
            _animator.Play("Hungry");
            GameDataManager.ChangeInventory(ProductID, 1, false, true);
            AnalyticsManager.ProduceEvent(ProductID, 1, ConfigModel.GoodsConfigs[ProductID].Exp);
            GameDataManager.GameData.AnimalProductsCounter++;
            // The experience is added after the delay that the animation returns.
            var delay = CollectionUIAnimationController.PlayAddExpAnimation(transform.position,
                ConfigModel.GoodsConfigs[ProductID].Exp, true);
            CollectionUIAnimationController.PlayAddGoodsAnimation(transform.position, ProductID, 1);
            GameDataManager.AddExp(ConfigModel.GoodsConfigs[ProductID].Exp, delay);

            var visiblecount = 0; //product count
            for (var i = 0; i < transform.parent.childCount; i++)
            {
                var tmp = transform.parent.GetChild(i).gameObject.GetComponent<AnimalController>();
                if (tmp._data.State == AnimalState.Product)
                {
                    visiblecount++;
                    break;
                }
            }
            var visiblecount1 = 0; //hungry count
            for (var i = 0; i < transform.parent.childCount; i++)
            {
                var tmp = transform.parent.GetChild(i).gameObject.GetComponent<AnimalController>();
                if (tmp._data.State == AnimalState.Hunger)
                {
                    visiblecount1++;
                    break;
                }
            }

            Assets.Farm.Scripts.Controller.SectorMenuController.AnimalPenIconRestriction(visiblecount > 0, visiblecount1 > 0);
        }

        private void Update()
        {
            // The walk started by Wander runs before any state check, and a Removal state stops it
            // where it is.
            if (_isNew == true)
            {
                transform.position += _direction*Time.deltaTime*_moveSpeed;
                if (Vector3.Distance(transform.position, _nextWorldPosition) < 0.1f)
                {
                    _isNew = false;
                    _localTilePosition = _nextTilePosition;
                    _data.WPos = transform.localPosition;
                    _data.Angle = transform.localEulerAngles;
                    MatchState();
                }
                if (TouchController.Init.State == UIState.Removal)
                {
                    _isNew = false;
                    MatchState();
                    return;
                }
            }
            // Only Full animals wander and count time.
            if (_data.State != AnimalState.Full)
            {
                return;
            }
            // During Removal the animal idles, and its move timer restarts at 3 seconds.
            if (TouchController.Init.State == UIState.Removal)
            {
                _animator.Play("Idle");
                _moveIntervalTime = 3f;
                _isMoving = false;
                return;
            }

            if (_moveIntervalTime > 0)
            {
                _moveIntervalTime -= Time.deltaTime;
            }
            else
            {
                MoveNextPosition();
                _moveIntervalTime = UnityEngine.Random.Range(12f, 20f);
            }

            if (_isMoving)
            {
                transform.position += _direction*Time.deltaTime*_moveSpeed;
                if (Vector3.Distance(transform.position, _nextWorldPosition) < 0.1f)
                {
                    _isMoving = false;
                    _localTilePosition = _nextTilePosition;
                    _data.WPos = transform.localPosition;
                    _data.Angle = transform.localEulerAngles;
                    _animator.Play("Idle");
                }
            }
            
            if (_data.State != AnimalState.Full)
            {
                return;
            }

            // Until the guide is over, ElapsedTime is held at 0 each frame unless it already
            // equals Timer, as it does after SpeedUp. In that case it grows by unscaled time and
            // passes Timer.
            if (!GameDataManager.MyGameData.CurrentGuideStateNew.Equals(GuideState.GuideOver) && ElapsedTime != Timer)
            {
                ElapsedTime = 0;
            }
            else
            {
                // Unscaled delta time keeps production running at real-time speed even when
                // Time.timeScale changes.
                ElapsedTime += Time.unscaledDeltaTime;
            }

            if (ElapsedTime < Timer)
            {
                return;
            }

            _data.State = AnimalState.Product;
            gameObject.layer = 15;
            _animator.Play("Full");
            _data.WPos = transform.localPosition;
            _data.Angle = transform.localEulerAngles;
            _moveIntervalTime = 3f;
            _isMoving = false;

            var visiblecount = 0; //hungry count
            for (var i = 0; i < transform.parent.childCount; i++)
            {
                var tmp = transform.parent.GetChild(i).gameObject.GetComponent<AnimalController>();
                if (tmp._data.State == AnimalState.Hunger)
                {
                    visiblecount++;
                    break;
                }
            }

            // This animal now has a product, so the first flag is passed as true and only hungry
            // siblings are scanned.
            Assets.Farm.Scripts.Controller.SectorMenuController.AnimalPenIconRestriction(true, visiblecount > 0);
        }
    }
}
