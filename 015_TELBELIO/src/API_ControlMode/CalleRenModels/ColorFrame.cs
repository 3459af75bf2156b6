/*
 * Holds one frame of nine colors, Rgb0 through Rgb8, as bindable properties whose setters go
 * through BaseModel.SetProperty. LightsModel keeps two of these. One holds the keyframe being
 * edited, which it watches and writes back into the profile. The other holds the preview colors
 * the device reports. Its copy helpers map slot n to entry n of a keyframe's RGB list, so the nine
 * slots line up with the first nine entries of that list.
 */
using TELBELIO.CalleRen.Core.Models;
using System.Windows.Media;

namespace API_ControlMode.CalleRenModels
{
    public class ColorFrame : BaseModel
    {
        private Color rgb0;

        private Color rgb1;

        private Color rgb2;

        private Color rgb3;

        private Color rgb4;

        private Color rgb5;

        private Color rgb6;

        private Color rgb7;

        private Color rgb8;

        /// <summary>
        /// Every slot has the same shape, so adding or removing one also needs the matching line in
        /// both copy helpers of LightsModel.
        /// </summary>
        public Color Rgb0
        {
            get
            {
                return rgb0;
            }

            set
            {
                SetProperty(ref rgb0, value);
            }
        }

        public Color Rgb1
        {
            get
            {
                return rgb1;
            }

            set
            {
                SetProperty(ref rgb1, value);
            }
        }

        public Color Rgb2
        {
            get
            {
                return rgb2;
            }

            set
            {
                SetProperty(ref rgb2, value);
            }
        }

        public Color Rgb3
        {
            get { return rgb3; }
            set { SetProperty(ref rgb3, value); }
        }

        public Color Rgb4
        {
            get { return rgb4; }
            set { SetProperty(ref rgb4, value); }
        }

        public Color Rgb5
        {
            get { return rgb5; }
            set { SetProperty(ref rgb5, value); }
        }

        public Color Rgb6
        {
            get { return rgb6; }
            set { SetProperty(ref rgb6, value); }
        }

        public Color Rgb7
        {
            get { return rgb7; }
            set { SetProperty(ref rgb7, value); }
        }

        public Color Rgb8
        {
            get { return rgb8; }
            set { SetProperty(ref rgb8, value); }
        }
    }
}
