namespace UC_LiveUpdate
{
    /// <summary>
    /// The state of the install progress animation: title, message and percentage, and whether
    /// the animation (and its percent text) is running.
    /// </summary>
    public partial class AnimationControlClass
    {
        public bool showAnimation;
        public bool showPercentText;
        public string TitleString = "";
        public string MessageString = "";
        public int ProgressValue;

        public bool IsAnimating { get; private set; }

        public void StartAnimation()
        {
            IsAnimating = true;
        }

        public void StopAnimation()
        {
            IsAnimating = false;
        }
    }
}
