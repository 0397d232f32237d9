/*
 * Editor entries for weights and targets are turned into the board's BoardObjectWeight and
 * BoardTarget types. The list extensions map each entry in order into a new list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EditorScene
{
    [Serializable]
    public class EditorAdditionalItem
    {
        public BoardObjectType type;
        public int counter;
        public int amount;
        /// <summary>
        /// -1 unless set; copied only into weights.
        /// </summary>
        public int limit = -1;

        /// <summary>
        /// amount becomes the weight; type, counter and limit are copied as they are.
        /// </summary>
        public BoardObjectWeight ConvertToWeights()
        {
            BoardObjectWeight item = new BoardObjectWeight();
            item.type = type;
            item.counter = counter;
            item.weight = amount;
            item.limit = limit;
            return item;
        }

        /// <summary>
        /// Carries type, counter and amount, but not limit.
        /// </summary>
        public BoardTarget ConvertToTargets()
        {
            BoardTarget item = new BoardTarget();
            item.type = type;
            item.counter = counter;
            item.amount = amount;
            return item;
        }
    }

    [Serializable]
    public static class EditorAdditionalItemExtentions
    {
        /// <summary>
        /// Always returns a new list; an empty input gives an empty list.
        /// </summary>
        public static List<BoardObjectWeight> ConvertListToWeights(this List<EditorAdditionalItem> list)
        {
            List<BoardObjectWeight> result = new List<BoardObjectWeight>();
            foreach (var obj in list)
            {
                result.Add(obj.ConvertToWeights());
            }
            return result;
        }

        public static List<BoardTarget> ConvertListToTargets(this List<EditorAdditionalItem> list)
        {
            List<BoardTarget> result = new List<BoardTarget>();
            foreach (var obj in list)
            {
                result.Add(obj.ConvertToTargets());
            }
            return result;
        }
    }
}
