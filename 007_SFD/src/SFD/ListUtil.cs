/*
 * Produces a shuffled copy of a list by repeatedly picking a random element from a working copy
 * and appending it to a new list, so the input list is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SFD
{
    public static class ListUtil
    {
        /// <summary>
        /// Randomizes an input list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">Input list</param>
        /// <param name="rnd"></param>
        /// <returns></returns>
        public static List<T> RandomizeList<T>(List<T> list, Random rnd)
        {
            if (list == null)
            {
                return null;
            }

            List<T> workingList = new List<T>(list.Count);
            workingList.AddRange(list);

            List<T> resultList = new List<T>();

            while(workingList.Count > 0)
            {
                // The upper bound of Next is exclusive, so the index always hits a remaining
                // element, and removing it means each element is taken exactly once.
                int index = rnd.Next(0, workingList.Count);
                resultList.Add(workingList[index]);
                workingList.RemoveAt(index);
            }

            return resultList;
        }
    }
}
