/*
 * Tracks which tiles of a square animal pen are taken and which animals live there, so animals can
 * find room to move and be split up when two share a tile. The pen's BuildingProperty supplies the
 * side length, and the grid is built once as side × side InternalTile entries numbered row by row.
 * Neighbour lookups treat a tile as free when it is empty or its animal is not in the Full state.
 * After the app is paused, HandleAnimalOverlap is hooked to the server time sync event. It
 * rebuilds tile occupancy from the non-Full animals and sends any duplicates off to wander.
 */
using JallaRio.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Farm.Scripts
{
    public class AnimalAIManager : MonoBehaviour
    {
        private BuildingProperty _penBuildingProperty;
        private int _maxSize;

        public List<InternalTile> InternalTiles = new List<InternalTile>();
        public List<AnimalController> AnimalList = new List<AnimalController>();

        private void Awake()
        {
            _penBuildingProperty = GetComponent<BuildingProperty>();
            // Only TileSizeX is read, so the grid is always square.
            _maxSize = _penBuildingProperty.TileSizeX;
            SetInternalTiles();
        }

        public void Initialize()
        {
            // Same setup as Awake; the guard in SetInternalTiles stops a repeated call from adding
            // the tiles twice.
            _penBuildingProperty = GetComponent<BuildingProperty>();
            _maxSize = _penBuildingProperty.TileSizeX;
            SetInternalTiles();
        }
        private void Start()
        {

        }

        public void SetInternalTiles()
        {
            // Returns once the list holds more than one tile, so the grid is filled a single time.
            if (InternalTiles.Count > 1)
            {
                return;
            }

            for (int i = 0; i < _maxSize; i++)
            {
                for (int j = 0; j < _maxSize; j++)
                {
                    // Index is row-major: with side 4, the tile at (2, 1) gets 2 × 4 + 1 = 9.
                    InternalTiles.Add(new InternalTile { Position = new Vector2(i, j), HasAnimal = false, Index = i * _maxSize + j });
                }
            }
        }

        /// <summary>
        /// Returns the first animal in the Full state, or null when there is none.
        /// </summary>
        public AnimalController GetMovableAnimal()
        {
            AnimalController animal = null;
            for (int i = 0; i < AnimalList.Count; i++)
            {
                if (AnimalList[i].State == AnimalState.Full)
                {
                    animal = AnimalList[i];
                    break;
                }
            }
            return animal;
        }

        public List<int> GetSurroundingEmptyTiles(int index)
        {
            // Example with side 4 and index 5: top 1, down 9, left 4 and right 6 are all checked.
            // Index 4 has no left neighbour because 4 % 4 is 0, and index 7 has no right neighbour
            // because 8 % 4 is 0.
            List<int> surroundingEmptyIndex = new List<int>();
            //top
            if (index - _maxSize >= 0)
            {
                if (!InternalTiles[index - _maxSize].HasAnimal)
                {
                    surroundingEmptyIndex.Add(index - _maxSize);
                }
                else
                {
                    // AnimalIndex is a position in AnimalList, so the two must stay in step; a
                    // taken tile still counts as free when its animal is not Full.
                    if (AnimalList[InternalTiles[index - _maxSize].AnimalIndex].State != AnimalState.Full)
                    {
                        surroundingEmptyIndex.Add(index - _maxSize);
                    }
                }
            }

            //down
            if (index + _maxSize < _maxSize * _maxSize)
            {
                if (!InternalTiles[index + _maxSize].HasAnimal)
                {
                    surroundingEmptyIndex.Add(index + _maxSize);
                }
                else
                {
                    if (AnimalList[InternalTiles[index + _maxSize].AnimalIndex].State != AnimalState.Full)
                    {
                        surroundingEmptyIndex.Add(index + _maxSize);
                    }
                }
            }

            //left
            if (index - 1 >= 0 && index % _maxSize != 0)
            {
                if (!InternalTiles[index - 1].HasAnimal)
                {
                    surroundingEmptyIndex.Add(index - 1);
                }
                else
                {
                    if (AnimalList[InternalTiles[index - 1].AnimalIndex].State != AnimalState.Full)
                    {
                        surroundingEmptyIndex.Add(index - 1);
                    }
                }
            }

            //right
            if (index + 1 < _maxSize * _maxSize && (index + 1) % _maxSize != 0)
            {
                if (!InternalTiles[index + 1].HasAnimal)
                {
                    surroundingEmptyIndex.Add(index + 1);
                }
                else
                {
                    if (AnimalList[InternalTiles[index + 1].AnimalIndex].State != AnimalState.Full)
                    {
                        surroundingEmptyIndex.Add(index + 1);
                    }
                }
            }

            return surroundingEmptyIndex;
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Data.GameDataManager.OnServerTimeSyncCompleted -= HandleAnimalOverlap;
                // Removing the handler before adding it keeps at most one subscription, however
                // many pauses happen.
                Data.GameDataManager.OnServerTimeSyncCompleted += HandleAnimalOverlap;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the static event from calling into a destroyed pen.
            Data.GameDataManager.OnServerTimeSyncCompleted -= HandleAnimalOverlap;
        }

        /// <summary>
        /// Handles the situation when 2 animals overlap with each other due to some algorithm problem.
        /// Assign each animal a new position and update the information accordingly.
        /// </summary>
        public void HandleAnimalOverlap()
        {
            if (AnimalList.Count < 2)
            {
                return;
            }
            // Check if more than 2 animals are holding the same position
            List<AnimalController> animalInConflict = new List<AnimalController>();

            for (int i = 0; i < AnimalList.Count; i++)
            {
                // Only animals not in the Full state take part in the overlap check and in the
                // rebuilt occupancy.
                if (AnimalList[i].State != AnimalState.Full)
                {
                    animalInConflict.Add(AnimalList[i]);
                }
            }
            // No conflict
            if (animalInConflict.Count < 2)
            {
                return;
            }
            List<Vector2> unrepeatedPositions;
            List<AnimalController> conflictedAnimals = CheckAnimalOverlap(animalInConflict, out unrepeatedPositions);

            // Tile 0 is handled on its own because its position is Vector2.zero, the same value
            // FirstOrDefault returns below when nothing matches.
            if (unrepeatedPositions.Contains(Vector2.zero))
            {
                InternalTiles[0].HasAnimal = true;
            }
            else
            {
                InternalTiles[0].HasAnimal = false;
            }

            // Each remaining tile is marked taken exactly when some kept position equals its
            // Position.
            for (int i = 1; i < InternalTiles.Count; i++)
            {
                Vector2 tempPosition = unrepeatedPositions.FirstOrDefault(pos => pos == InternalTiles[i].Position);
                if (tempPosition != Vector2.zero)
                {
                    InternalTiles[i].HasAnimal = true;
                }
                else
                {
                    InternalTiles[i].HasAnimal = false;
                }
            }
            //Handle animal overlap here
            if (conflictedAnimals.Count > 0)
            {
                // Each animal beyond the first on a shared tile is sent to wander somewhere new.
                for (int i = 0; i < conflictedAnimals.Count; i++)
                {
                    conflictedAnimals[i].Wander();
                }
            }
        }
        private List<AnimalController> CheckAnimalOverlap(List<AnimalController> idleAnimals, out List<Vector2> unrepeatedPositions)
        {
            List<AnimalController> conflicts = new List<AnimalController>();

            unrepeatedPositions = new List<Vector2>();
            for (int i = 0; i < idleAnimals.Count; i++)
            {
                // The first animal seen on a position keeps it; any later animal on the same
                // position is returned as a conflict.
                if (!unrepeatedPositions.Contains(idleAnimals[i].LocalTilePosition))
                {
                    unrepeatedPositions.Add(idleAnimals[i].LocalTilePosition);
                }
                else
                {
                    conflicts.Add(idleAnimals[i]);
                }
            }
            return conflicts;
        }
    }
    public class InternalTile
    {
        public Vector2 Position;
        public bool HasAnimal;
        public int Index;
        /// <summary>
        /// Index into the owning manager's AnimalList for the animal on this tile.
        /// </summary>
        public int AnimalIndex;
    }
}
