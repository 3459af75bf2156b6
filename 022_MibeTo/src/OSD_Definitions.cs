/*
 * Defines the value types that describe on-screen OSD elements: OSDItem holds an element's bounds,
 * labels, mouse and focus state and images, and OSDDragRegion holds a slider area. Both are
 * structs, so a copy taken from a list or field is independent and must be written back for a
 * change to take effect. Setting OSDItem's position or OSDDragRegion's slider length also updates
 * dependent fields from MibeTo layout values and raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Windows.Forms;

namespace MibeTo
{
    public struct OSDItem
    {
        private int _OSDX;
        private int _OSDY;
        public int OSDX
        {
            get { return _OSDX; }
            set {
                // The branch depends on enum order. Types from Empty to OSDLayoutMenuItem and from
                // OSDSystemInfoToastYes to OSDEndTaskToastNo store only the coordinate; all other
                // types also place their image and text from MibeTo offsets. itemType is read at
                // assignment time, so it must be set before OSDX or OSDY for the intended branch
                // to run.
                if (this.itemType >= OSDItemType.Empty && this.itemType <= OSDItemType.OSDLayoutMenuItem
                    || this.itemType >= OSDItemType.OSDSystemInfoToastYes && this.itemType <= OSDItemType.OSDEndTaskToastNo)
                    _OSDX = value;
                else
                {
                    _OSDX = value;
                    // Example: with OSDX 100 and MibeTo.osdImageLeft 10, itemImageX becomes 110.
                    // The Y-based fields use the current _OSDY, so a later OSDY assignment
                    // recomputes all of them again.
                    this.itemImageX = _OSDX + MibeTo.osdImageLeft;
                    this.itemImageY = _OSDY + MibeTo.osdImageTop;
                    this.itemImageWidth = MibeTo.osdImageWidth;
                    this.itemImageHeight = MibeTo.osdImageHeight;
                    this.osdDisplayNameY = _OSDY + MibeTo.osdImageDisplayNameTop;
                    this.osdDisplayStatusX = _OSDX + MibeTo.osdImageDisplayStatusLeft;
                    this.osdDisplayStatusY = _OSDY + MibeTo.osdImageDisplayStatusTop;
                }
                OnPropertyChanged("OSDX");
            }
        }
        public int OSDY
        {
            get { return _OSDY; }
            set
            {
                if (this.itemType >= OSDItemType.Empty && this.itemType <= OSDItemType.OSDLayoutMenuItem
                    || this.itemType >= OSDItemType.OSDSystemInfoToastYes && this.itemType <= OSDItemType.OSDEndTaskToastNo)
                    _OSDY = value;
                else
                {
                    _OSDY = value;
                    this.itemImageX = _OSDX + MibeTo.osdImageLeft;
                    this.itemImageY = _OSDY + MibeTo.osdImageTop;
                    this.itemImageWidth = MibeTo.osdImageWidth;
                    this.itemImageHeight = MibeTo.osdImageHeight;
                    this.osdDisplayNameY = _OSDY + MibeTo.osdImageDisplayNameTop;
                    this.osdDisplayStatusX = _OSDX + MibeTo.osdImageDisplayStatusLeft;
                    this.osdDisplayStatusY = _OSDY + MibeTo.osdImageDisplayStatusTop;
                }
                OnPropertyChanged("OSDY");
            }
        }
        public int Width;
        public int Height;

        public OSDItemType itemType;
        public String osdDisplayName;
        public int osdDisplayNameX;
        public int osdDisplayNameY;
        public String osdDisplayStatus;
        public int osdDisplayStatusX;
        public int osdDisplayStatusY;

        public bool mouseOver;
        public bool mouseLButtonDown;
        public int mouseLButtonDownX;
        public int mouseLButtonDownY;
        public bool mouseLButtonUp;
        public bool mouseRButtonDown;
        public bool mouseRButtonUp;

        public bool visible;
        public bool focus;
        /// <summary>
        /// Item types that focus moves to from this item in each direction.
        /// </summary>
        public OSDItemType focusUp;
        public OSDItemType focusDown;
        public OSDItemType focusLeft;
        public OSDItemType focusRight;

        public OSDDragRegion dragRegion;
        public OSDItemImage backgroundImagePress;
        public OSDItemImage backgroundImage;

        public OSDItemImage itemImage;
        public int itemImageX;
        public int itemImageY;
        public int itemImageWidth;
        public int itemImageHeight;

        /// <summary>
        /// Returns a field-by-field copy. Reference fields, such as the strings and the
        /// PropertyChanged handler list, are shared rather than cloned.
        /// </summary>
        public OSDItem ShallowCopy()
        {
            return (OSDItem)this.MemberwiseClone();
        }
        /// <summary>
        /// Because OSDItem is a struct, handlers added to one copy are carried by copies made from
        /// it afterwards, but not by copies made before.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public struct OSDDragRegion : INotifyPropertyChanged
    {
        public int OSDX;
        public int OSDY;
        public int Width;
        public int Height;
        public string osdDisplayName;
        public string osdDisplayStatus;
        public bool mouseOver;
        public bool mouseLButtonDown;
        public int mouseLButtonDownX;
        public int mouseLButtonDownY;
        public bool mouseLButtonUp;
        public bool mouseRButtonDown;
        public bool mouseRButtonUp;
        public bool visible;
        public bool focus;
        public int sliderValue;
        public int sliderValueMax;
        public int sliderValueMin;
        private int _sliderValueLength;
        /// <summary>
        /// Maps a pixel length along the slider onto sliderValue. Below 0, it clamps to 0 and the
        /// minimum; above MibeTo.sliderWidth, it clamps to that width and the maximum. Otherwise it
        /// scales linearly and truncates: with min 0, max 100, sliderWidth 200 and length 50,
        /// sliderValue = 0 + (int)(100 * 50 / 200) = 25.
        /// </summary>
        public int sliderValueLength
        {
            get { return _sliderValueLength; }
            set
            {
                if (value < 0)
                {
                    _sliderValueLength = 0;
                    this.sliderValue = this.sliderValueMin;
                }
                else if (value > MibeTo.sliderWidth)
                {
                    _sliderValueLength = MibeTo.sliderWidth;
                    this.sliderValue = this.sliderValueMax;
                }
                else
                {
                    _sliderValueLength = value;
                    this.sliderValue = this.sliderValueMin + (int)((this.sliderValueMax - this.sliderValueMin) * (float)value / MibeTo.sliderWidth);
                }
                OnPropertyChanged("sliderValueLength");
            }
        }
        private float _sliderValueLength2;
        /// <summary>
        /// Applies the same mapping to a float length, so fractional positions such as 50.5 are
        /// kept, while sliderValue is still truncated to int.
        /// </summary>
        public float sliderValueLength2
        {
            get { return _sliderValueLength2; }
            set
            {
                if (value < 0)
                {
                    _sliderValueLength2 = 0;
                    this.sliderValue = this.sliderValueMin;
                }
                else if (value > MibeTo.sliderWidth)
                {
                    _sliderValueLength2 = MibeTo.sliderWidth;
                    this.sliderValue = this.sliderValueMax;
                }
                else
                {
                    _sliderValueLength2 = value;
                    this.sliderValue = this.sliderValueMin + (int)((this.sliderValueMax - this.sliderValueMin) * (float)value / MibeTo.sliderWidth);
                }
                OnPropertyChanged("sliderValueLength2");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
