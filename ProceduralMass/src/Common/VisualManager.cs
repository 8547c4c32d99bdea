/*
 * Keeps one display style per integer ID in a shared static dictionary, and sets each style's Show
 * and Faded flags from the ShowAll switch and the SelectedIDs list. GetStyle creates a style the
 * first time an ID is requested. Callers change SelectedIDs in place and then call UpdateIDs so
 * that styles already stored pick up the new selection. Setting ShowAll recomputes Show at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProceduralMass.Variation;
using ProceduralMass.Mass;

namespace ProceduralMass.Common
{
    public static class VisualManager
    {
        public class VisualStyle
        {
            public bool Visible { get; set; }

            public bool Show { get; set; }

            public bool Faded { get; set; }

            /// <summary>
            /// A style built here starts faded, whereas GetStyle fades only IDs outside the
            /// selection.
            /// </summary>
            public VisualStyle()
            {
                Visible = true;
                Show = true;
                Faded = true;
            }
        }

        public static bool ShowAll
        {
            get {return _showAll;}
            set 
            { 
                _showAll = value;

                foreach (var style in VisualStyles)
                {
                    // When ShowAll is off, an ID stays shown only if it is selected; Faded is left
                    // unchanged here.
                    style.Value.Show = _showAll | _selectedIDs.Contains(style.Key);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so edits to it affect later GetStyle and UpdateIDs
        /// calls.
        /// </summary>
        public static List<int> SelectedIDs
        {
            get { return _selectedIDs; }
        }        

        private static Dictionary<int, VisualStyle>
            VisualStyles = new Dictionary<int,VisualStyle>();

        private static bool _showAll = true;
        private static List<int> _selectedIDs = new List<int>();

        public static void UpdateIDs()
        {
            foreach (var style in VisualStyles)
            {
                style.Value.Show = _showAll | _selectedIDs.Contains(style.Key);
                style.Value.Faded = !_selectedIDs.Contains(style.Key);
            }
        }

        /// <summary>
        /// Returns the same stored instance on every call for an ID, so a holder of it sees later
        /// UpdateIDs and ShowAll changes.
        /// </summary>
        public static VisualStyle GetStyle(int id)
        {
            if (!VisualStyles.ContainsKey(id))
                VisualStyles.Add(id, 
                    new VisualStyle{Visible = true, 
                        Show = _showAll | _selectedIDs.Contains(id),
                        Faded = !_selectedIDs.Contains(id)});
            return VisualStyles[id];
        }

        public static void RemoveStyle(int id)
        {
            if (VisualStyles.ContainsKey(id))
                VisualStyles.Remove(id);
        }

        public static void ClearStyles()
        {
            VisualStyles.Clear();
        }

        public static bool Fill { get; set; }

        public static bool ShowParcel { get; set; }

        public static bool ShowAllBuildings { get; set; }
    }
}
