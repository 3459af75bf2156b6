/*
 * Drives the keyboard motion of the game-library carousel. It builds zoom animations for the tile
 * being left and for its neighbour, slides the window of shown items one step after a move, and
 * prepares the three background entries behind the carousel. AnimationZoomGL only appends
 * animations to a storyboard that the caller passes in and starts. Sb_gl_CompletedTwo, which has
 * the shape of a Completed handler, shifts Manipulate_GL_Items by one slot and refills the freed
 * end from GL_Items, wrapping around. BG_moving reads the same window and the focused ListViewItem
 * to fill gl_dynamicBG_Iitems. All of them rely on the ListView's containers lining up position by
 * position with Manipulate_GL_Items.
 */
using System.Linq;

namespace UC_GameLibrary
{
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 動態創造列表動畫的方法，因為要放大旁邊的圖片，所以不能在XAML已經定義好。
        /// </summary>
        private System.Windows.Media.Animation.Storyboard AnimationZoomGL(System.Windows.Media.Animation.Storyboard sb_lv, System.Collections.Generic.IEnumerable<System.Windows.Controls.ListViewItem> ilvit, System.Windows.Input.Key direct, int index)
        {
            // Works on sb_lv in two halves. First the tile at index is animated down to its
            // resting size. Then the neighbour in the direction of travel is animated up to the
            // enlarged size: index + 1 for Key.Right, index - 1 for any other key. Nothing is
            // started here. Count walks the whole sequence once, and each ElementAt below may walk
            // it again unless ilvit is a list.
            int totalCount = System.Linq.Enumerable.Count(ilvit);
            // An index outside the containers returns the storyboard untouched, so a stale
            // SelectedIndex does not throw. For example, index 7 with 7 containers adds nothing.
            if (index < 0 || index >= totalCount)
            {
                return sb_lv;
            }

            // The ContentPresenter inside the container is the templated parent that FindName
            // needs. The template is fetched again from the selector instead of being read from
            // the presenter, so named parts are found only when the selector returns the template
            // that was actually applied to this item.
            var wapContentPresenter = FindVisualChild<System.Windows.Controls.ContentPresenter>(ilvit.ElementAt(index));
            // SelectTemplate is called on the container's ContentTemplateSelector directly, so a
            // container without a selector throws NullReferenceException here.
            var dataTemplate = ilvit.ElementAt(index).ContentTemplateSelector.SelectTemplate(ilvit.ElementAt(index).Content, wapContentPresenter);

            // Item data is read from Manipulate_GL_Items at the same position as the container, so
            // the window collection and the containers must stay aligned index for index. A
            // shorter collection throws ArgumentOutOfRangeException here or at the neighbour's
            // index.
            var m_item = Manipulate_GL_Items;
            // Two kinds of tile are handled: regular entries, and the entries whose
            // IdentificationCode is "game library" or "add game". Regular entries split again by
            // ImageType "1", by GameCover, or neither, because each kind's template names
            // different inner elements.
            if ((m_item[index].IdentificationCode != "game library") && (m_item[index].IdentificationCode != "add game"))
            {
                // This branch and the GameCover branch look up and animate the same named parts to
                // the same sizes. The outer grid goes to 389 x 186 and both images to 381 x 178,
                // which is 8 px smaller than the grid each way.
                if (m_item[index].ImageType == "1")
                {
                    // FindName returns null when a name is absent from the applied template, and
                    // the direct cast keeps that null instead of throwing.
                    System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                    System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                    System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                    System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                    //放大GL Listview Item
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 389); //162 * 2.4
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 186);
                    //放大Clip Path Image
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 178);
                    //放大遊戲Cover文字
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 178);
                }
                else if (m_item[index].GameCover)
                {
                    // GameCover is only consulted when ImageType is not "1", and it leads to
                    // exactly the same parts and sizes as the branch above.
                    System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                    System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                    System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                    System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                    //放大GL Listview Item
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 389); //162 * 2.4
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 186);
                    //放大Clip Path Image
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 178);
                    //放大遊戲Cover文字
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 178);
                }
                else
                {
                    // Tiles without a cover image use a coloured Border sized like the images in
                    // the other branches (381 x 178). Their inner content grid shrinks to 100 x
                    // 100.
                    System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                    System.Windows.Controls.Border dataTemplate_bg_color = (System.Windows.Controls.Border)dataTemplate.FindName("bd_bg_color", wapContentPresenter);
                    System.Windows.Controls.Grid dataTemplate_ClipPathImage_Grid = (System.Windows.Controls.Grid)dataTemplate.FindName("_ClipPathImage_Grid", wapContentPresenter);
                    //放大GL Listview Item
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 389); //162 * 2.4
                    AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 186);
                    //放大Clip Path Image
                    AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.HeightProperty, 178);
                    //放大遊戲Cover內容
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.WidthProperty, 100);
                    AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.HeightProperty, 100);
                }
            }
            else
            {
                // The "game library" and "add game" tiles shrink their icon to 103 x 101 and their
                // caption to font size 24 with a 28 px bottom margin. The enlarged values later in
                // this method are 150 x 150, 30 and 48.
                System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                System.Windows.Controls.Image dataTemplate_ClipPathImageGL = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImageGL", wapContentPresenter);
                System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                //放大GL Listview Item
                AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 389); //162 * 2.4
                AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 186);
                //放大Clip Path Image
                AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.WidthProperty, 103);
                AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.HeightProperty, 101);
                //放大遊戲Cover文字
                AddDoubleAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.Controls.TextBlock.FontSizeProperty, 24);
                // The margin is animated as a whole Thickness, so any left, top or right margin
                // the template sets is driven to 0 along with the bottom one.
                AddThicknessAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(0, 0, 0, 28));

            }
            // ActualHeight and ActualWidth are read before sb_lv runs, so the log shows the tile's
            // current size, not the 389 x 186 target.
            System.Console.WriteLine($"Smaller:  Name: {m_item[index].Id}, Height: {ilvit.ElementAt(index).ActualHeight}, Width: {ilvit.ElementAt(index).ActualWidth}");


            // Only Key.Right enlarges the right-hand neighbour. Every other key, not only
            // Key.Left, falls through to the left-hand branch.
            if (direct == System.Windows.Input.Key.Right)
            {
                //右側放大
                if (index + 1 < totalCount)
                {
                    // The neighbour check above uses the container count, so at index totalCount -
                    // 1 no neighbour is touched and only the log in the else branch runs.
                    wapContentPresenter = FindVisualChild<System.Windows.Controls.ContentPresenter>(ilvit.ElementAt(index + 1));
                    dataTemplate = ilvit.ElementAt(index + 1).ContentTemplateSelector.SelectTemplate(ilvit.ElementAt(index + 1).Content, wapContentPresenter);
                    if ((m_item[index + 1].IdentificationCode != "game library") && (m_item[index + 1].IdentificationCode != "add game"))
                    {
                        // Regular neighbours grow to 560 x 261 and raise
                        // grid_gl_listView_bigF2_second_part_for_manipulate to opacity 1. The
                        // special entries further down drive the same grid to 0, so the grid's
                        // opacity follows whichever kind of tile becomes enlarged.
                        if (m_item[index + 1].ImageType == "1")
                        {
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                            System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover文字
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                        }
                        else if (m_item[index + 1].GameCover)
                        {
                            // Same parts, sizes and opacity as the ImageType "1" neighbour branch
                            // just above.
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                            System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover文字
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 261);
                        }
                        else
                        {
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Border dataTemplate_bg_color = (System.Windows.Controls.Border)dataTemplate.FindName("bd_bg_color", wapContentPresenter);
                            // Cover-less neighbours scale their content grid from 100 to 150, the
                            // 1.5 factor noted beside it. The coloured Border grows to the full
                            // 560 x 261, the same as the grid that holds it; in the shrink half it
                            // stayed 8 px smaller.
                            System.Windows.Controls.Grid dataTemplate_ClipPathImage_Grid = (System.Windows.Controls.Grid)dataTemplate.FindName("_ClipPathImage_Grid", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover內容
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.WidthProperty, 150); //100 * 1.5
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.HeightProperty, 150);
                        }
                    }
                    else
                    {
                        // Opacity 0 here hides that grid whenever a "game library" or "add game"
                        // tile is the one being enlarged.
                        System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                        System.Windows.Controls.Image dataTemplate_ClipPathImageGL = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImageGL", wapContentPresenter);
                        System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                        //放大GL Grid的Opacity
                        AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 0);
                        //放大GL Listview Item
                        AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                        AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                        //放大Clip Path Image
                        AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.WidthProperty, 150);
                        AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.HeightProperty, 150);
                        //放大遊戲Cover文字
                        AddDoubleAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.Controls.TextBlock.FontSizeProperty, 30);
                        // The target Thickness (0, 0, 0, 48) also zeroes the other three sides, as
                        // in the shrink half.
                        AddThicknessAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(0, 0, 0, 48));
                    }

                    // As with the shrink log, these are the sizes before the storyboard runs.
                    System.Console.WriteLine($"Larger:  Name: {m_item[index + 1].Id}, Height: {ilvit.ElementAt(index + 1).ActualHeight}, Width: {ilvit.ElementAt(index + 1).ActualWidth}");
                }
                else
                {
                    // Reached when index is the last container. No neighbour is enlarged, but the
                    // shrink animations added above stay in sb_lv.
                    System.Console.WriteLine("已經是最後一個項目，取消右側放大動畫。");
                }
            }
            else
            {
                //左側放大
                if (index - 1 >= 0)
                {
                    // Mirror of the right-hand branch using index - 1. The sizes, opacity values
                    // and margins match it exactly.
                    wapContentPresenter = FindVisualChild<System.Windows.Controls.ContentPresenter>(ilvit.ElementAt(index - 1));
                    dataTemplate = ilvit.ElementAt(index - 1).ContentTemplateSelector.SelectTemplate(ilvit.ElementAt(index - 1).Content, wapContentPresenter);
                    if ((m_item[index - 1].IdentificationCode != "game library") && (m_item[index - 1].IdentificationCode != "add game"))
                    {
                        if (m_item[index - 1].ImageType == "1")
                        {
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                            System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover文字
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                        }
                        else if (m_item[index - 1].GameCover)
                        {
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage", wapContentPresenter);
                            System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                            System.Windows.Controls.Image dataTemplate_ClipPathImage_ForTransparent = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImage_ForTransparent", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover文字
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_ForTransparent, System.Windows.FrameworkElement.HeightProperty, 261);
                        }
                        else
                        {
                            System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                            System.Windows.Controls.Border dataTemplate_bg_color = (System.Windows.Controls.Border)dataTemplate.FindName("bd_bg_color", wapContentPresenter);
                            System.Windows.Controls.Grid dataTemplate_ClipPathImage_Grid = (System.Windows.Controls.Grid)dataTemplate.FindName("_ClipPathImage_Grid", wapContentPresenter);
                            //放大GL Grid的Opacity
                            AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 1);
                            //放大GL Listview Item
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                            //放大Clip Path Image
                            AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                            AddDoubleAnimation(sb_lv, dataTemplate_bg_color, System.Windows.FrameworkElement.HeightProperty, 261);
                            //放大遊戲Cover內容
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.WidthProperty, 150); //100 * 1.5
                            AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImage_Grid, System.Windows.FrameworkElement.HeightProperty, 150);
                        }
                    }
                    else
                    {
                        System.Windows.Controls.Grid dataTemplatelV_GL_ListViewItem = (System.Windows.Controls.Grid)dataTemplate.FindName("lV_GL_ListViewItem", wapContentPresenter);
                        System.Windows.Controls.Image dataTemplate_ClipPathImageGL = (System.Windows.Controls.Image)dataTemplate.FindName("_ClipPathImageGL", wapContentPresenter);
                        System.Windows.Controls.TextBlock dataTemplate_GlLvItem = (System.Windows.Controls.TextBlock)dataTemplate.FindName("_GlLvItem", wapContentPresenter);
                        //放大GL Grid的Opacity
                        AddOpacityAnimation(sb_lv, grid_gl_listView_bigF2_second_part_for_manipulate, 0);
                        //放大GL Listview Item
                        AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.WidthProperty, 560); //233 * 2.4
                        AddDoubleAnimation(sb_lv, dataTemplatelV_GL_ListViewItem, System.Windows.FrameworkElement.HeightProperty, 261); //109 * 2.4
                        //放大Clip Path Image
                        AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.WidthProperty, 150);
                        AddDoubleAnimation(sb_lv, dataTemplate_ClipPathImageGL, System.Windows.FrameworkElement.HeightProperty, 150);
                        //放大遊戲Cover文字
                        AddDoubleAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.Controls.TextBlock.FontSizeProperty, 30);
                        AddThicknessAnimation(sb_lv, dataTemplate_GlLvItem, System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(0, 0, 0, 48));
                    }

                    System.Console.WriteLine($"Larger:  Name: {m_item[index - 1].Id}, Height: {ilvit.ElementAt(index - 1).ActualHeight}, Width: {ilvit.ElementAt(index - 1).ActualWidth}");
                }
                else
                {
                    // At index 0 only the shrink half ends up in the storyboard, just as for the
                    // last item on a right move.
                    System.Console.WriteLine("已經是最前面一個項目，取消左側放大動畫。");
                }
            }
            // The returned reference is sb_lv itself, so a caller can ignore the result and still
            // start its own storyboard.
            return sb_lv;
        }

        /// <summary>
        /// Slides the window of items one step after a move. The entry leaving one end is dropped,
        /// the next entry from GL_Items comes in at the other end with wraparound, and the matching
        /// container is hidden, repositioned, re-templated and shown again. The direction comes
        /// from global_key and the position from listView_GL.SelectedIndex.
        /// </summary>
        private void Sb_gl_CompletedTwo(object sender, System.EventArgs e)
        {
            // Rotation only happens with at least five library items; with fewer,
            // Manipulate_GL_Items is left as it is.
            if (GL_Items.Count >= 5)
            {
                // A blank Item fills the slot opened by the shift before being overwritten below,
                // so the window keeps the same count across the shift.
                Item item = new Item();
                System.Windows.Controls.ListViewItem lvi = null;
                try
                {
                    // global_key holds the direction of the last move; any value other than
                    // Key.Right is handled as a left move.
                    if (global_key == System.Windows.Input.Key.Right)
                    {
                        // The anchor is the item three slots right of the selection, found in
                        // GL_Items by Id so that its successor can be taken from the full list.
                        // FindIndex gives -1 when no Id matches, and on this branch that leads to
                        // GL_Items[0].
                        var index = GL_Items.ToList().FindIndex(r => r.Id == Manipulate_GL_Items[(listView_GL.SelectedIndex + 3)].Id);
                        // Removing slot 0 and appending at the end moves every remaining entry one
                        // position to the left.
                        Manipulate_GL_Items.RemoveAt(0);
                        Manipulate_GL_Items.Insert(Manipulate_GL_Items.Count, item);
                        // Wraparound example with eight library items: an anchor at GL_Items[7]
                        // puts GL_Items[0] into slot 6, and an anchor at GL_Items[3] puts
                        // GL_Items[4] there.
                        if (index == (GL_Items.Count - 1))
                        {
                            Manipulate_GL_Items[6] = GL_Items[0];
                        }
                        else
                        {
                            Manipulate_GL_Items[6] = GL_Items[index + 1];
                        }

                        // ContainerFromIndex returns null for a container that has not been
                        // generated. The resulting NullReferenceException lands in the catch
                        // below, after the collection has already been shifted.
                        lvi = (System.Windows.Controls.ListViewItem)listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.Items.Count - 1);
                        // The last container is hidden and its left margin set to
                        // array_gl_item_location_right[7], placing the incoming entry at the right
                        // end before it is shown again below.
                        lvi.Visibility = System.Windows.Visibility.Hidden;
                        lvi.Margin = new System.Windows.Thickness(array_gl_item_location_right[7], 0, 0, 0);
                    }
                    else
                    {
                        // For a left move the anchor is the item just left of the selection. If
                        // its Id is not found, index is -1 and the else branch below reads
                        // GL_Items[-2], which throws into the catch after the window has already
                        // shifted.
                        var index = GL_Items.ToList().FindIndex(r => r.Id == Manipulate_GL_Items[(listView_GL.SelectedIndex - 1)].Id);
                        // Removing the last slot and inserting at 0 moves every entry one position
                        // right. Slot 0 is then refilled with the anchor's predecessor, wrapping
                        // to the last GL_Items entry when the anchor is GL_Items[0].
                        Manipulate_GL_Items.RemoveAt(Manipulate_GL_Items.Count - 1);
                        Manipulate_GL_Items.Insert(0, item);
                        if (index == 0)
                        {
                            Manipulate_GL_Items[0] = GL_Items[GL_Items.Count - 1];
                        }
                        else
                        {
                            Manipulate_GL_Items[0] = GL_Items[index - 1];
                        }

                        // The first container is hidden and placed at
                        // array_gl_item_location_left[0], the left-end counterpart of the right
                        // move.
                        lvi = (System.Windows.Controls.ListViewItem)listView_GL.ItemContainerGenerator.ContainerFromIndex(0);
                        lvi.Visibility = System.Windows.Visibility.Hidden;
                        lvi.Margin = new System.Windows.Thickness(array_gl_item_location_left[0], 0, 0, 0);
                    }

                    // InvokeAsync only queues ApplyTemplate at Render priority and returns at
                    // once. The Visibility assignment that follows therefore runs before the
                    // queued ApplyTemplate does.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        lvi.ApplyTemplate();
                    }, System.Windows.Threading.DispatcherPriority.Render);
                    lvi.Visibility = System.Windows.Visibility.Visible;
                }
                catch (System.Exception ex)
                {
                    // Failures are only written to the console. The method returns normally, and
                    // whatever part of the shift had completed stays in place.
                    System.Console.WriteLine(ex.Message);
                }
            }

        }

        /// <summary>
        /// Prepares the background strip for a move in key_direct. It checks the end-of-list gate,
        /// builds previous, current and next DynamicBGItem entries around the focused container's
        /// slot, reorders them for the direction, and publishes them as gl_dynamicBG_Iitems. Last,
        /// it starts a storyboard whose completion sets bBGAnimationCompleted.
        /// </summary>
        private void BG_moving(System.Windows.Input.Key key_direct)
        {
            // bStartBGAnimation gates presses at the list ends. At SelectedIndex 0, a Left press
            // runs once while the flag is true and clears it. Further Left presses there return
            // early until a press away from the end sets the flag true again.
            if (key_direct == System.Windows.Input.Key.Left)
            {
                if (listView_GL.SelectedIndex == 0)
                {
                    if (bStartBGAnimation == true)
                    {
                        bStartBGAnimation = false;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    bStartBGAnimation = true;
                }
            }
            else if (key_direct == System.Windows.Input.Key.Right)
            {
                // Right at the last index follows the same gate. The >= also covers an empty
                // ListView, where SelectedIndex is -1 and Items.Count - 1 is -1.
                if (listView_GL.SelectedIndex >= listView_GL.Items.Count - 1)
                {
                    if (bStartBGAnimation == true)
                    {
                        bStartBGAnimation = false;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    bStartBGAnimation = true;
                }
            }

            // Keys other than Left and Right reach this point without touching bStartBGAnimation.
            System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.ThicknessAnimation thicknessAnim = new System.Windows.Media.Animation.ThicknessAnimation();

            System.Collections.ObjectModel.ObservableCollection<Item> oC = new System.Collections.ObjectModel.ObservableCollection<Item>();
            // oC refers to the same collection object as Manipulate_GL_Items, so the reads below
            // see the current window contents.
            oC = Manipulate_GL_Items;

            // dbgI_list collects three background entries in order: the item before the focused
            // one, the focused item, and the item after it.
            System.Collections.Generic.List<DynamicBGItem> dbgI_list = new System.Collections.Generic.List<DynamicBGItem>();
            // n counts containers in the order GetListViewItemsFromList yields them and is used as
            // an index into oC, so that order has to match the window's order.
            int n = 0;
            // With five or more library items the window wraps: the neighbours of the first and
            // last slot come from the opposite end of oC.
            if (GL_Items.Count >= 5)
            {
                foreach (System.Windows.Controls.ListViewItem lvi in ViewClass.GetListViewItemsFromList(listView_GL))
                {
                    // Only the focused container is processed. If none has focus, the loop ends
                    // without changing gl_dynamicBG_Iitems and the storyboard below still starts.
                    if (lvi.IsFocused)
                    {
                        // Focused at slot 0: the previous entry wraps around to oC[oC.Count - 1].
                        if (n == 0)
                        {
                            // Each DynamicBGItem copies the source item's image, brush, image
                            // type, identification code and background flag; the image may then be
                            // replaced below.
                            DynamicBGItem dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[oC.Count - 1].BgImageSource,
                                DynamicBgLGBrush = oC[oC.Count - 1].LGBrush,
                                DynamicBgImageType = oC[oC.Count - 1].ImageType,
                                DynamicBgIdentificationCode = oC[oC.Count - 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[oC.Count - 1].BackgroundSetting
                            };
                            try
                            {
                                // When BackgroundSetting is true the copied BgImageSource is kept.
                                // Otherwise an item with ImageType "0" and an empty
                                // IdentificationCode takes Default_ImageSource instead, and every
                                // other item keeps BgImageSource. Every entry built below repeats
                                // this rule.
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[oC.Count - 1].BgImageSource;
                                }
                                else if ((oC[oC.Count - 1].ImageType == "0") && (oC[oC.Count - 1].IdentificationCode == ""))
                                {
                                     dbgI.DynamicBgImageSource = oC[oC.Count - 1].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }


                            dbgI_list.Add(dbgI);

                            // n is 0 here, so this entry is oC[0], the focused item.
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n].BgImageSource,
                                DynamicBgLGBrush = oC[n].LGBrush,
                                DynamicBgImageType = oC[n].ImageType,
                                DynamicBgIdentificationCode = oC[n].IdentificationCode,
                                DynamicBackgroundSetting = oC[n].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n].BgImageSource;
                                }
                                else if ((oC[n].ImageType == "0") && (oC[n].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                            // oC[1], the item after the focused first slot, completes the three
                            // entries.
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n + 1].BgImageSource,
                                DynamicBgLGBrush = oC[n + 1].LGBrush,
                                DynamicBgImageType = oC[n + 1].ImageType,
                                DynamicBgIdentificationCode = oC[n + 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n + 1].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n + 1].BgImageSource;
                                }
                                else if ((oC[n + 1].ImageType == "0") && (oC[n + 1].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n + 1].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                        }
                        else if (n == (oC.Count - 1))
                        {

                            // Focused at the last slot: the previous entry is oC[n - 1], and the
                            // next entry wraps around to oC[0], built third below.
                            DynamicBGItem dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n - 1].BgImageSource,
                                DynamicBgLGBrush = oC[n - 1].LGBrush,
                                DynamicBgImageType = oC[n - 1].ImageType,
                                DynamicBgIdentificationCode = oC[n - 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n - 1].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n - 1].BgImageSource;
                                }
                                else if ((oC[n - 1].ImageType == "0") && (oC[n - 1].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n - 1].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n].BgImageSource,
                                DynamicBgLGBrush = oC[n].LGBrush,
                                DynamicBgImageType = oC[n].ImageType,
                                DynamicBgIdentificationCode = oC[n].IdentificationCode,
                                DynamicBackgroundSetting = oC[n].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n].BgImageSource;
                                }
                                else if ((oC[n].ImageType == "0") && (oC[n].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                            // Wraparound partner of the oC[oC.Count - 1] lookup used when the
                            // first slot is focused.
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[0].BgImageSource,
                                DynamicBgLGBrush = oC[0].LGBrush,
                                DynamicBgImageType = oC[0].ImageType,
                                DynamicBgIdentificationCode = oC[0].IdentificationCode,
                                DynamicBackgroundSetting = oC[0].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[0].BgImageSource;
                                }
                                else if ((oC[0].ImageType == "0") && (oC[0].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[0].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                        }
                        else
                        {
                            // A middle slot takes oC[n - 1], oC[n] and oC[n + 1] directly; for n =
                            // 3 that is slots 2, 3 and 4.
                            DynamicBGItem dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n - 1].BgImageSource,
                                DynamicBgLGBrush = oC[n - 1].LGBrush,
                                DynamicBgImageType = oC[n - 1].ImageType,
                                DynamicBgIdentificationCode = oC[n - 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n - 1].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n - 1].BgImageSource;
                                }
                                else if ((oC[n - 1].ImageType == "0") && (oC[n - 1].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n - 1].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n].BgImageSource,
                                DynamicBgLGBrush = oC[n].LGBrush,
                                DynamicBgImageType = oC[n].ImageType,
                                DynamicBgIdentificationCode = oC[n].IdentificationCode,
                                DynamicBackgroundSetting = oC[n].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n].BgImageSource;
                                }
                                else if ((oC[n].ImageType == "0") && (oC[n].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);

                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n + 1].BgImageSource,
                                DynamicBgLGBrush = oC[n + 1].LGBrush,
                                DynamicBgImageType = oC[n + 1].ImageType,
                                DynamicBgIdentificationCode = oC[n + 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n + 1].BackgroundSetting
                            };
                            try
                            {
                                if (dbgI.DynamicBackgroundSetting == true)
                                {
                                    dbgI.DynamicBgImageSource = oC[n + 1].BgImageSource;
                                }
                                else if ((oC[n + 1].ImageType == "0") && (oC[n + 1].IdentificationCode == ""))
                                {
                                    dbgI.DynamicBgImageSource = oC[n + 1].Default_ImageSource;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message);
                            }

                            dbgI_list.Add(dbgI);
                        }

                        // Reorders for the direction of travel, traced with [P, F, N]. Right moves
                        // N to slot 1, giving [P, N, F], and slot 1 is then replaced by dbg_keep,
                        // giving [P, dbg_keep, F].
                        if (key_direct == System.Windows.Input.Key.Right)
                        {
                            //右側 往前動畫
                            ChangePosition(dbgI_list, 2, 1);
                            dbgI_list[1] = dbg_keep;
                        }
                        else
                        {
                            //左側 往前動畫
                            ChangePosition(dbgI_list, 1, 0);
                            // Left moves F to slot 0, giving [F, P, N], and slot 1 then becomes
                            // dbg_keep, giving [F, dbg_keep, N].
                            dbgI_list[1] = dbg_keep;
                        }
                        // A new ObservableCollection is built from the list and assigned,
                        // replacing the previous gl_dynamicBG_Iitems object instead of editing it.
                        // The break stops the scan after the focused container.
                        gl_dynamicBG_Iitems = new System.Collections.ObjectModel.ObservableCollection<DynamicBGItem>(dbgI_list);
                        break;
                    }
                    n++;
                }
            }
            else
            {
                // With fewer than five items there is no wraparound: neighbours are taken at n - 1
                // and n + 1 directly. Each lookup sits inside its own try, so an end slot yields
                // an empty entry instead of leaving the method.
                foreach (System.Windows.Controls.ListViewItem lvi in ViewClass.GetListViewItemsFromList(listView_GL))
                {
                    if (lvi.IsFocused)
                    {
                        // Starting from an empty DynamicBGItem matters at slot 0. There oC[-1]
                        // throws inside the initializer, the assignment never happens, and this
                        // empty entry is the one added.
                        DynamicBGItem dbgI = new DynamicBGItem();

                        try
                        {
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n - 1].BgImageSource,
                                DynamicBgLGBrush = oC[n - 1].LGBrush,
                                DynamicBgImageType = oC[n - 1].ImageType,
                                DynamicBgIdentificationCode = oC[n - 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n - 1].BackgroundSetting
                            };

                            if (dbgI.DynamicBackgroundSetting == true)
                            {
                                dbgI.DynamicBgImageSource = oC[n - 1].BgImageSource;
                            }
                            else if ((oC[n - 1].ImageType == "0") && (oC[n - 1].IdentificationCode == ""))
                            {
                                dbgI.DynamicBgImageSource = oC[n - 1].Default_ImageSource;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                        dbgI_list.Add(dbgI);

                        try
                        {
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n].BgImageSource,
                                DynamicBgLGBrush = oC[n].LGBrush,
                                DynamicBgImageType = oC[n].ImageType,
                                DynamicBgIdentificationCode = oC[n].IdentificationCode,
                                DynamicBackgroundSetting = oC[n].BackgroundSetting
                            };

                            if (dbgI.DynamicBackgroundSetting == true)
                            {
                                dbgI.DynamicBgImageSource = oC[n].BgImageSource;
                            }
                            else if ((oC[n].ImageType == "0") && (oC[n].IdentificationCode == ""))
                            {
                                dbgI.DynamicBgImageSource = oC[n].Default_ImageSource;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }

                        dbgI_list.Add(dbgI);


                        try
                        {
                            dbgI = new DynamicBGItem
                            {
                                DynamicBgImageSource = oC[n + 1].BgImageSource,
                                DynamicBgLGBrush = oC[n + 1].LGBrush,
                                DynamicBgImageType = oC[n + 1].ImageType,
                                DynamicBgIdentificationCode = oC[n + 1].IdentificationCode,
                                DynamicBackgroundSetting = oC[n + 1].BackgroundSetting
                            };

                            if (dbgI.DynamicBackgroundSetting == true)
                            {
                                dbgI.DynamicBgImageSource = oC[n + 1].BgImageSource;
                            }
                            else if ((oC[n + 1].ImageType == "0") && (oC[n + 1].IdentificationCode == ""))
                            {
                                dbgI.DynamicBgImageSource = oC[n + 1].Default_ImageSource;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // At the last slot oC[n + 1] throws and the entry is reset to an empty
                            // item here. Without this line the focused entry built just above
                            // would be added a second time.
                            dbgI = new DynamicBGItem();
                            System.Console.WriteLine(ex.Message);
                        }

                        dbgI_list.Add(dbgI);

                        // Without dbg_keep the middle slot is filled from the list itself. With
                        // [P, F, N], Right gives [P, N, F] and then [P, P, F]; Left gives [F, P,
                        // N] and then [F, N, N].
                        if (key_direct == System.Windows.Input.Key.Right)
                        {
                            //右側 往前動畫
                            ChangePosition(dbgI_list, 2, 1);
                            dbgI_list[1] = dbgI_list[0];
                        }
                        else
                        {
                            //左側 往前動畫
                            ChangePosition(dbgI_list, 1, 0);
                            dbgI_list[1] = dbgI_list[2];
                        }

                        gl_dynamicBG_Iitems = new System.Collections.ObjectModel.ObservableCollection<DynamicBGItem>(dbgI_list);
                        break;
                    }
                    n++;
                }
            }

            // Sb_bg_moving_Completed sets bBGAnimationCompleted once this storyboard reports
            // completion.
            sb.Completed += Sb_bg_moving_Completed;
            // Requests 60 frames per second for the storyboard's timeline.
            System.Windows.Media.Animation.Timeline.SetDesiredFrameRate(sb, 60);
            sb.Begin();
        }


        /// <summary>
        /// Moves one entry within the list in place. Both indices are checked against the count
        /// before removal, so an invalid pair leaves the list untouched. Insert accepts an index
        /// equal to the shortened count, so a move to the last position still works: in [A, B, C],
        /// (0, 2) gives [B, C, A].
        /// </summary>
        private void ChangePosition(System.Collections.Generic.List<DynamicBGItem> list, int oldIndex, int newIndex)
        {
            // 檢查是否索引有效
            if (oldIndex < 0 || oldIndex >= list.Count || newIndex < 0 || newIndex >= list.Count)
            {
                return;
            }

            // 移動元素
            DynamicBGItem itemToMove = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, itemToMove);
        }

        private void Sb_bg_moving_Completed(object sender, System.EventArgs e)
        {
            // Marks the background move as finished through bBGAnimationCompleted; this handler
            // only ever sets the flag to true.
            bBGAnimationCompleted = true;
        }

        private void Sb_fadeInOut_Completed(object sender, System.EventArgs e)
        {
        }

        private void GL_PF_LVItem_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
