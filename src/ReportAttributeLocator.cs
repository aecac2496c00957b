using Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    public class ReportAttributeLocator
    {

        /// <summary>
        /// Stops SetWidth from moving starts again while a relocation is in progress.
        /// </summary>
        private bool _updatingStarts;
        private readonly GetSortedListDelegate _getSortedList;
        private const int DEFAULT_WIDTH = 10;
        /// <summary>
        /// The last column has no next start to measure against, so its width is kept here; -1
        /// means not known.
        /// </summary>
        private const int LAST_WIDTH_UNSET = -1;
        private const int DEFAULT_START = 1;
        private int _lastWidth = LAST_WIDTH_UNSET;

        public ReportAttributeLocator(GetSortedListDelegate getSortedList)
        {
            _getSortedList = getSortedList;
        }

        internal int LastWidth
        {
            get { return _lastWidth; }
            set { _lastWidth = value; }
        }

        #region Start

        public static int GetStart(StyleNode node) 
        {
            var startString = node["Start"].ToString();
            // Throws when "Start" is missing its numeric text.
            return int.Parse(startString);
        }

        private static void SetStart(StyleNode node, int start)
        {
            node["Start"] = start;
        }

        #endregion

        #region Width

        /// <summary>
        /// Returns the calculated Width for the column described by the inputs
        /// </summary>
        /// <param name="node">reference Style node that represents the attribute to be sized</param>
        /// <returns>calculated width</returns>
        public int GetWidth(StyleNode node)
        {
            //get the list               
            IList<StyleNode> sortedList = _getSortedList();

            return GetWidth(sortedList, node);
        }

        /// <summary>
        /// Returns the width for the column who's node is in the sortedList at index i.
        /// </summary>
        /// <param name="sortedList">list of all nodes in this group</param>
        /// <param name="node">node whose width is being requested</param>
        /// <returns>width of column named as node</returns>
        internal int GetWidth(IList<StyleNode> sortedList, StyleNode node)
        {
            int start = GetIndex(sortedList, node);
            // For the last node next equals start, so the width falls back to MaxChars or
            // LastWidth.
            int stop = GetNextIndex(start, sortedList.Count);

            return GetWidth(sortedList, start, stop);
        }

        /// <summary>
        /// Finds the width of the node at index, if index is not found in the collection, returns 0
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        internal int GetWidth(IList<StyleNode> sortedList, int index)
        {
            int result;

            //special case is the last element where the last style is actually 
            //calculted and saved off when user is setting width of neighbor           
            if ((index == (sortedList.Count - 1)) && (LastWidth > 0))
            {
                result = LastWidth;
            }
            else
            {
                // MaxChars of zero or less falls back to width 10.
                int maxChars = int.Parse(sortedList.ElementAt(index)["MaxChars"].ToString());
                if (maxChars > 0)
                {
                    result = maxChars;
                }
                else
                {
                    result = DEFAULT_WIDTH;
                }
                //save off the width of the last one just in case
                if (index == (sortedList.Count - 1))
                {
                    LastWidth = result;
                }
            }

            return result;
        }

        internal int GetWidth(IList<StyleNode> sortedList, int startIndex, int endIndex)
        {
            int result;

            // This function needs to make a judgement call on what to do with
            // a start index past the end of the collection
            if (endIndex > (sortedList.Count - 1))
            {                
                // An end index past the list measures by MaxChars instead.
                result =  GetWidth(sortedList, startIndex);
            }  
            else if (startIndex != endIndex)
            { 
                // This function needs to be ready to use the normal case 
                // of start and end index next to one another
                StyleNode start = sortedList[startIndex];
                StyleNode end = sortedList[endIndex];

                int s = GetStart(start);
                int e = GetStart(end);

                // Width is the gap between starts, so starts 1 and 11 give 10.
                result = e - s;
            }
            else
            {
                result = GetWidth(sortedList, startIndex);
            }

            return result;
        }

        /// <summary>
        /// Attemps to the set the new Width for a given column.  While this function only takes
        /// one column at a time, the results will be feed through the group to properly change
        /// the MaxChars attribute for all columns.
        /// </summary>
        /// <param name="node">reference Style node that represents the attribute to be sized</param>
        /// <param name="chars">number of characters wide the report should be if possible</param>
        public void SetWidth(StyleNode node, int newWidth)
        {                        
            //get the list 
            IList<StyleNode> sortedList = _getSortedList(); 
            // A change of 10 to 14 gives delta 4, moving every later start by 4.
            var delta = newWidth - GetWidth(sortedList, node);
            
            // Only change widths if the value passed in if it is different than the current value.
            // Also, don't change starts if they are already in the middle of being changed.
            if ((delta != 0) && (!_updatingStarts))
            {
                int startHere = GetIndex(sortedList, node);
                int stopHere = GetNextIndex(startHere, sortedList.Count);

                // Equal indexes mean the node is last, so no later column has to move.
                if (startHere != stopHere)
                {
                    _updatingStarts = true;
                    try
                    {
                        //we need to follow the list to be moved down the list and adjust
                        //the width appropriately                   
                        RelocateRange(sortedList, stopHere, sortedList.Count - 1, delta); 
                    }
                    finally
                    {
                        _updatingStarts = false;
                    }
                }
                else //this is the last item in the list
                {
                    //signup to update when the next one is moved
                    LastWidth = newWidth;
                }
            }  
        }

        #region Statics

        internal static int GetIndex(IList<StyleNode> sortedList, StyleNode node)
        {
            return sortedList.IndexOf(node);
        }

        /// <summary>
        /// Calculates the next index for the collection described by the count
        /// </summary>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        internal static int GetNextIndex(int index, int count)
        {
            // Clamped so the last index maps to itself; with count 0 it gives -1.
            return Math.Min(index + 1, count - 1);
        }

        #endregion


        #region Start & Width - FOR COM ONLY GETSTART & DELETE ITEM
        /// <summary>
        /// Returns the calculated GetNextStart for the new column described by the inputs
        /// </summary>
        /// <param name="node">reference Style node that represents the attribute to be sized</param>
        /// <returns>calculated width</returns>
        public int GetNextStart()
        {
            //get the list               
            IList<StyleNode> sortedList = _getSortedList();

            return GetNextStart(sortedList);
        }

        public int GetNextStart(IList<StyleNode> sortedList)
        {
            // This is our magic number
            int result = DEFAULT_START;
            // An empty or null list starts the first column at 1.
            if (sortedList != null && sortedList.Count > 0)
            {                
                var last = sortedList.Last();           
                // A last column at 21 with width 10 gives next start 31.
                result = GetStart(last) + GetWidth(sortedList, last);
            }            
            // Reset after the call so the next width of the new last column is recomputed.
            LastWidth = LAST_WIDTH_UNSET; 
            return result;            
        }
        #endregion

        /// <summary>
        /// Relocates all nodes in the range, min-max by the widthChange.  If widthChange > 0
        /// the new starts will be larger.  If < 0 the new starts will be smaller
        /// </summary>
        /// <param name="sortedList"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="widthChange"></param>
        private static void RelocateRange(IList<StyleNode> sortedList, int min, int max, int widthChange)
        {
            // Max is inclusive; min greater than max moves nothing.
            for (int index = min; index < (max + 1); index++)
            {
                var node = sortedList.ElementAt(index);
                SetStart(node, GetStart(node) + widthChange);
            }
        }


        /// <summary>
        /// This function updates all the remaining columns after node by the delta width of node.
        /// This is when the node will post back to this locator and request it relocate it after
        /// some node that is being changed and saved out.
        /// </summary>
        /// <param name="node"></param>
        public void RelocateAfterNode(IList<StyleNode> sortedList, StyleNode node) 
        {            
            int index = sortedList.IndexOf(node);
            if (index > -1)
            {
                // Later columns close the gap left by node, each moving back by its width.
                RelocateRange(sortedList, index + 1, sortedList.Count - 1, -GetWidth(sortedList, node));
            }

            //if the node was last in the list then update the LastWidth
            if (index == sortedList.Count - 1) 
            {  
                if (sortedList.Count > 1)
                {
                    // After removal of the last, the new last takes the gap to its former
                    // neighbour.
                    LastWidth = GetWidth(sortedList, sortedList.Count - 2, sortedList.Count - 1);
                }
                else //items count == 1
                {
                    LastWidth = LAST_WIDTH_UNSET;
                }                
            }
        }
        /// <summary>
        /// Relocates the nodes when the sourceIndex is less than the targetIndex
        /// </summary>
        /// <param name="sortedList"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="targetIndex"></param>
        private void RelocateDownTheList(IList<StyleNode> sortedList, int sourceIndex, int targetIndex)
        {
            // A move of one place down does nothing here.
            if ((sourceIndex < targetIndex) && ((targetIndex - sourceIndex) > 1))
            {
                StyleNode source = sortedList.ElementAt(sourceIndex);
                int sourceWidth = GetWidth(sortedList, source);

                //Gets the width of what needs to relocate
                int targetWidth = GetWidth(sortedList, targetIndex - 1, targetIndex);

                //update the following down by the sourceWidth
                RelocateRange(sortedList, sourceIndex + 1, targetIndex - 1, -(sourceWidth));

                //update the one being moved
                StyleNode reference = sortedList.ElementAt(targetIndex - 1);
                int referenceStart = GetStart(reference);
                SetStart(source, referenceStart + targetWidth);

                //if the target was last in the list then update the LastWidth
                if (targetIndex >= sortedList.Count) 
                {                    
                    LastWidth = sourceWidth;                       
                }
            }

        }
        /// <summary>
        /// Relocates the nodes when the sourceIndex is greater than the targetIndex
        /// </summary>
        /// <param name="sortedList"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="targetIndex"></param>
        private void RelocateUpTheList(IList<StyleNode> sortedList, int sourceIndex, int targetIndex)
        {
            if (sourceIndex > targetIndex)
            {
                var source = sortedList.ElementAt(sourceIndex);
                int sourceWidth = GetWidth(sortedList, source);

                var reference = sortedList.ElementAt(targetIndex);
                int referenceStart = GetStart(reference);

                // Remains unset in a one-item list.
                int refWidth = LAST_WIDTH_UNSET;
                if (sortedList.Count > 1)
                {
                    // The width before the source, taken before the starts shift.
                    refWidth = GetWidth(sortedList, sourceIndex - 1, sourceIndex);
                }
                //update the in between by sourceWidth
                RelocateRange(sortedList, targetIndex, sourceIndex - 1, sourceWidth);

                //update the one being moved
                SetStart(source, referenceStart);

                //if the source was last in the list then update the LastWidth
                if (sourceIndex >= (sortedList.Count - 1))
                {                    
                    LastWidth = refWidth;
                }
            }
        }

        /// <summary>
        /// Relocates all the nodes being moved up or down 1 or more places in the collection.
        /// </summary>
        /// <param name="sortedList"></param>
        /// <param name="sourceIndex"></param>
        /// <param name="targetIndex"></param>
        public void RelocateItems(IList<StyleNode> sortedList, int sourceIndex, int targetIndex)
        {                        
            // Set before any move so width changes raised by the moves don't relocate starts
            // again.
            _updatingStarts = true;
            try
            {
                if (sourceIndex < targetIndex)
                {
                    RelocateDownTheList(sortedList, sourceIndex, targetIndex);
                }
                else if (sourceIndex > targetIndex)
                {
                    RelocateUpTheList(sortedList, sourceIndex, targetIndex);
                }
            }
            finally
            {
                _updatingStarts = false;
            }
        }
        #endregion
    }
}
