namespace UC_GameLibrary
{
    public partial class UserControl1
    {
        /// <summary>
        /// One picture or video of the game's media gallery (uc_gp_mediaGallery_listbox).
        /// </summary>
        public class MediaCollectCapture
        {
            public string FilePath { get; set; }
            public int MediaIndex { get; set; }
        }
    }
}
