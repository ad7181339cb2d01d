/*
 * Entry item of type Starter that walks the graph of linked items depth-first to measure routes.
 * CalculatePathLength keeps the direction lengths of the current route on a stack and records a
 * Branch with their sum and count whenever a route ends at a station. At each item it follows the
 * first direction and then the second.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts
{
    public class VehicleEntryItem : LevelItemBase
    {
        private struct Branch
        {
            public float Length;
            public int ItemCount;
        }
        
        private readonly Stack<float> _stack = new Stack<float>();
        private readonly List<Branch> _branches = new List<Branch>();
        
        protected override void Awake()
        {
            Type = LevelItemType.Starter;
            base.Awake();
        }

        private void CalculatePathLength(Direction direction)
        {
            if (direction.ConnectedLevelItem == null)
            {
                return;
            }
            _stack.Push(direction.Length);
            if (direction.ConnectedLevelItem.Directions != null)
            {
                CalculatePathLength(direction.ConnectedLevelItem.Directions[0]);
            }

            if (direction.ConnectedLevelItem.Type == LevelItemType.Station)
            {
                // Example: directions of length 2 and 3 ending at a station give Length 5 and
                // ItemCount 2.
                var branch = new Branch { ItemCount = _stack.Count };
                var array = _stack.ToArray();
                for (var i = 0; i < branch.ItemCount; i++)
                {
                    branch.Length += array[i];
                }

                _branches.Add(branch);
            }
            
            if (direction.ConnectedLevelItem.Directions != null && direction.ConnectedLevelItem.Directions.Length > 1)
            {
                CalculatePathLength(direction.ConnectedLevelItem.Directions[1]);
            }

            // Popping on return lets the second branch reuse the shared prefix of lengths.
            _stack.Pop();
        }
    }
}
