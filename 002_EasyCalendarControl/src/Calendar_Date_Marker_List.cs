using System;
using System.Collections.Generic;
using EasyCalendarControl;

namespace EasyCalendarControl
{
    /// <summary>
    /// List of Calendar_Date_Marker_Item
    /// </summary>
    public class Calendar_Date_Marker_List
    {
        /// <summary>
        /// Reference to Calendar_Date_Marker_List_Origin. Do not fiddle with it, unless you know what you are doing
        /// </summary>
        internal Dictionary<string, Calendar_Date_Marker_Item> Calendar_Date_Marker_List_Origin = new Dictionary<string, Calendar_Date_Marker_Item>();

        /// <summary>
        /// Count item
        /// </summary>
        public int Count { get { return Calendar_Date_Marker_List_Origin.Count; } }

        /// <summary>
        /// Add item
        /// If date already exist, new date is ignored
        /// </summary>
        /// <param name="Date_Marker_Item_In">Date to add as Calendar_Date_Marker_Item</param>
        public void Add(Calendar_Date_Marker_Item Date_Marker_Item_In)
        {
            // Items are keyed by Date_US, the invariant "yyyy-MM-dd" form of Date, so two items on
            // the same day collide even if their times differ. An item whose Date was never set
            // gets a null Date_US, and ContainsKey on a null key throws ArgumentNullException.
            if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US) == false)
            {
                // The first item added for a date wins; a later Add for the same day is silently
                // dropped. Use AddOrReplace to overwrite.
                Calendar_Date_Marker_List_Origin.Add(Date_Marker_Item_In.Date_US, Date_Marker_Item_In);
            }
        }

        /// <summary>
        /// Add list of items
        /// If date already exist, new date is ignored
        /// </summary>
        /// <param name="Date_Marker_Item_List_In">Dates to add as List Of Calendar_Date_Marker_Item</param>
        public void Add(List<Calendar_Date_Marker_Item> Date_Marker_Item_List_In)
        {
            // An empty list does nothing; a null list throws here on Count.
            if (Date_Marker_Item_List_In.Count > 0)
            {
                foreach (Calendar_Date_Marker_Item Date_Marker_Item_In in Date_Marker_Item_List_In)
                {
                    // Duplicates within the incoming list are also resolved first-wins, since each
                    // accepted item is visible to the next check.
                    if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US) == false)
                    {
                        Calendar_Date_Marker_List_Origin.Add(Date_Marker_Item_In.Date_US, Date_Marker_Item_In);
                    }
                }
            }
        }

        /// <summary>
        /// Add or replace item
        /// </summary>
        /// <param name="Date_Marker_Item_In">Date to add or replace as Calendar_Date_Marker_Item</param>
        public void AddOrReplace(Calendar_Date_Marker_Item Date_Marker_Item_In)
        {
            // Keeps the latest item per day, so in a list call the last duplicate in the list is
            // the one stored.
            if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US) == false)
            {
                Calendar_Date_Marker_List_Origin.Add(Date_Marker_Item_In.Date_US, Date_Marker_Item_In);
            }
            else
            {
                Calendar_Date_Marker_List_Origin[Date_Marker_Item_In.Date_US] = Date_Marker_Item_In;
            }
        }

        /// <summary>
        /// Add or replace items
        /// </summary>
        /// <param name="Date_Marker_Item_List_In">Dates to add or replace as List Of Calendar_Date_Marker_Item</param>
        public void AddOrReplace(List<Calendar_Date_Marker_Item> Date_Marker_Item_List_In)
        {
            if (Date_Marker_Item_List_In.Count > 0)
            {
                foreach (Calendar_Date_Marker_Item Date_Marker_Item_In in Date_Marker_Item_List_In)
                {
                    if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US) == false)
                    {
                        Calendar_Date_Marker_List_Origin.Add(Date_Marker_Item_In.Date_US, Date_Marker_Item_In);
                    }
                    else
                    {
                        Calendar_Date_Marker_List_Origin[Date_Marker_Item_In.Date_US] = Date_Marker_Item_In;
                    }
                }
            }
        }

        /// <summary>
        /// Does List contain date
        /// </summary>
        /// <param name="Date_Marker_Item_List_In">Date to check</param>
        public bool Contains(Calendar_Date_Marker_Item Date_Marker_Item_List_In)
        {
            // Matches by day only, not by reference, so any item with the same date answers true
            // even if its colour, icon or content differ.
            return Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_List_In.Date_US);
        }

        /// <summary>
        /// Delete item
        /// </summary>
        /// <param name="Date_Marker_Item_In">Date to delete as Calendar_Date_Marker_Item</param>
        public void Delete(Calendar_Date_Marker_Item Date_Marker_Item_In)
        {
            // Deletion is by day, so passing a different item object with the same Date removes
            // the stored one. An absent date is ignored.
            if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US))
            {
                Calendar_Date_Marker_List_Origin.Remove(Date_Marker_Item_In.Date_US);
            }
        }

        /// <summary>
        /// Delete items
        /// </summary>
        /// <param name="Date_Marker_Item_List_In">Dates to delete as List Of Calendar_Date_Marker_Item</param>
        public void Delete(List<Calendar_Date_Marker_Item> Date_Marker_Item_List_In)
        {
            if (Date_Marker_Item_List_In.Count > 0)
            {
                foreach (Calendar_Date_Marker_Item Date_Marker_Item_In in Date_Marker_Item_List_In)
                {
                    if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_Marker_Item_In.Date_US))
                    {
                        Calendar_Date_Marker_List_Origin.Remove(Date_Marker_Item_In.Date_US);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieved Canlendar date item by date
        /// </summary>
        /// <param name="Date_US_In">Date to retrive as Calendar_Date_Marker_Item</param>
        public Calendar_Date_Marker_Item GetByDate(String Date_US_In)
        {
            // The key must be in the same "yyyy-MM-dd" form Date_US uses, for example
            // "2024-03-05"; any other format never matches and returns null.
            if (Calendar_Date_Marker_List_Origin.ContainsKey(Date_US_In))
            {
                return Calendar_Date_Marker_List_Origin[Date_US_In];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clear all items
        /// </summary>
        public void Clear()
        {
            Calendar_Date_Marker_List_Origin.Clear();
        }
    }
}
