/*
 * Lets the user place a front photo and an optional back photo over a grid of eight square regions
 * and pan and pinch them. The user then either saves the selected regions to the picture library
 * (Cut mode) or pins one region as a start tile showing both sides (Tile mode). Most state lives
 * in IsolatedStorageSettings behind the properties at the end, so OnNavigatedTo can rebuild the
 * page after each navigation. The selected regions are recorded only in the border backgrounds
 * that SetActiveTiles paints. Launching from a pinned tile passes an app id, and OnNavigatedTo
 * then opens that task and quits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.IO.IsolatedStorage;
using System.Device.Location;
using System.ComponentModel;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace PictureCutter
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region 定数および構造体

        /// <summary>
        /// Cut saves the selected regions to the picture library through ExecuteCut, and Tile pins
        /// a single region as a start tile through btnPin_Tap. The value is kept in settings
        /// through CurrentMode, and Cut is what CurrentMode returns when nothing has been stored
        /// yet.
        /// </summary>
        private enum Modes
        {
            Cut, 
            Tile, 
        }
        /// <summary>
        /// Folder for the images that tiles show. CreateTile builds matching
        /// isostore:/Shared/ShellContent/ URIs by hand, so this path and those URIs must stay in
        /// step. SaveTileImage names the files here ImageId, a dash, the region name and a side
        /// suffix.
        /// </summary>
        private const string TileFolder = @"/Shared/ShellContent/";
        /// <summary>
        /// Folder holding the imported originals. task_Completed and OnNavigatedTo create it on
        /// demand before writing, but they build file paths with a literal /Images/ prefix rather
        /// than this constant.
        /// </summary>
        private const string ImageFolder = @"/Images";
        /// <summary>
        /// Side suffixes appended to ImageId for the stored originals and to ImageId plus region
        /// for tile images. SaveImage uses the front suffix for every album file, whichever side
        /// was cut.
        /// </summary>
        private const string ImageExtFront = @"-front.jpg";
        private const string ImageExtBack = @"-back.jpg";

        /// <summary>
        /// One entry of the app list shown in lbApp. Order is the list position and is what
        /// lbApp.SelectedIndex is matched against. Id is what goes into the tile URI's app
        /// parameter and what OnNavigatedTo switches on.
        /// </summary>
        public class TargetApp
        {
            public int Id { get; set; }
            public int Order { get; set; }
            public string Name { get; set; }
            public string NameJapanese { get; set; }
            /// <summary>
            /// Returns the Japanese name only for the exact ja-JP UI culture; every other culture,
            /// including other Japanese variants, gets Name.
            /// </summary>
            public string NameDisplay
            {
                get
                {
                    if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                    {
                        return NameJapanese;
                    }
                    else
                    {
                        return Name;
                    }
                }
            }
        }
        /// <summary>
        /// Orders run from 0 to 11 without a gap, so every list index maps to exactly one entry,
        /// while the Ids skip 5; selecting index 5, for example, stores Id 6. Id 0 means no app:
        /// OnNavigatedTo has no case for it, so such a tile just opens the page.
        /// </summary>
        public ObservableCollection<TargetApp> AppList = new ObservableCollection<TargetApp>() {
			new TargetApp() { Id=0, Order=0, Name="(不设置)",           NameJapanese="(設定しない)" },
			new TargetApp() { Id=1, Order=1, Name="电子邮件",            NameJapanese="メール" },
			new TargetApp() { Id=2, Order=2, Name="Internet Explorer",  NameJapanese="Internet Explorer" },
			new TargetApp() { Id=3, Order=3, Name="地图",               NameJapanese="地図" },
			new TargetApp() { Id=4, Order=4, Name="软件市场",             NameJapanese="软件市场" },
			new TargetApp() { Id=6, Order=5, Name="短信",               NameJapanese="短信" },
			new TargetApp() { Id=7, Order=6, Name="SNS",        NameJapanese="SNS投稿" },
			new TargetApp() { Id=8, Order=7, Name="谷歌搜索",           NameJapanese="谷歌搜索" },
			new TargetApp() { Id=9, Order=8, Name="飞行模式设置",       NameJapanese="フライトモード" },
			new TargetApp() { Id=10, Order=9, Name="蓝牙设置",           NameJapanese="蓝牙" },
			new TargetApp() { Id=11, Order=10, Name="手机网络",         NameJapanese="携帯ネットワーク" },
			new TargetApp() { Id=12, Order=11, Name="Wi-Fi 设置",        NameJapanese="Wi-Fi" },
		};
        /// <summary>
        /// One app Id per region, indexed by tile number minus one, where tile 1 is L1 and tile 8
        /// is R4. lbApp_SelectionChanged writes the entry for the region being set up, and
        /// task_Completed replaces the whole list with eight zeros whenever a new photo is loaded.
        /// </summary>
        public List<int> TileInfo = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 }; // タイルごとのアプリId (0:なし)
        
        /// <summary>
        /// Bindable holder for the theme-dependent toolbar images and their opacities; the
        /// constructor makes it the page DataContext. Throughout the page 0.3 is the dimmed,
        /// inactive look and 1.0 the active one, and SetPinIcon compares PinOpacity against 0.3 to
        /// decide whether pin buttons become enabled.
        /// </summary>
        public class Icons : INotifyPropertyChanged
        {
            private BitmapImage _FolderIcon;
            public BitmapImage FolderIcon
            {
                get { return _FolderIcon; }
                set
                {
                    _FolderIcon = value;
                    NotifyPropertyChanged("FolderIcon");
                }
            }

            private BitmapImage _ClearIcon;
            public BitmapImage ClearIcon
            {
                get { return _ClearIcon; }
                set
                {
                    _ClearIcon = value;
                    NotifyPropertyChanged("ClearIcon");
                }
            }

            private BitmapImage _MinusIcon;
            public BitmapImage MinusIcon
            {
                get { return _MinusIcon; }
                set
                {
                    _MinusIcon = value;
                    NotifyPropertyChanged("MinusIcon");
                }
            }

            private BitmapImage _AddIcon;
            public BitmapImage AddIcon
            {
                get { return _AddIcon; }
                set
                {
                    _AddIcon = value;
                    NotifyPropertyChanged("AddIcon");
                }
            }

            private BitmapImage _CaptureIcon;
            public BitmapImage CaptureIcon
            {
                get { return _CaptureIcon; }
                set
                {
                    _CaptureIcon = value;
                    NotifyPropertyChanged("CaptureIcon");
                }
            }

            private BitmapImage _PinIcon;
            public BitmapImage PinIcon
            {
                get { return _PinIcon; }
                set
                {
                    _PinIcon = value;
                    NotifyPropertyChanged("PinIcon");
                }
            }

            private BitmapImage _FlipIcon;
            public BitmapImage FlipIcon
            {
                get { return _FlipIcon; }
                set
                {
                    _FlipIcon = value;
                    NotifyPropertyChanged("FlipIcon");
                }
            }

            private BitmapImage _SettingIcon;
            public BitmapImage SettingIcon
            {
                get { return _SettingIcon; }
                set
                {
                    _SettingIcon = value;
                    NotifyPropertyChanged("SettingIcon");
                }
            }

            private double _ClearOpacity;
            public double ClearOpacity
            {
                get { return _ClearOpacity; }
                set
                {
                    _ClearOpacity = value;
                    NotifyPropertyChanged("ClearOpacity");
                }
            }

            private double _CaptureOpacity;
            public double CaptureOpacity
            {
                get { return _CaptureOpacity; }
                set
                {
                    _CaptureOpacity = value;
                    NotifyPropertyChanged("CaptureOpacity");
                }
            }

            private double _PinOpacity;
            public double PinOpacity
            {
                get { return _PinOpacity; }
                set
                {
                    _PinOpacity = value;
                    NotifyPropertyChanged("PinOpacity");
                }
            }

            private double _FlipOpacity;
            public double FlipOpacity
            {
                get { return _FlipOpacity; }
                set
                {
                    _FlipOpacity = value;
                    NotifyPropertyChanged("FlipOpacity");
                }
            }

            private double _SettingOpacity;
            public double SettingOpacity
            {
                get { return _SettingOpacity; }
                set
                {
                    _SettingOpacity = value;
                    NotifyPropertyChanged("SettingOpacity");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged on every set, even when the new value equals the old one.
            /// Copying the delegate into a local before the null check means an unsubscribe between
            /// the check and the call cannot lead to invoking null.
            /// </summary>
            private void NotifyPropertyChanged(String propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (null != handler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        private Icons icons = new Icons();

        // 設定中のタイル番号
        private int CurrentTileNumber;
        // 操作開始時の拡大率
        private double initialScale;

        /// <summary>
        /// Plain copy of the six CompositeTransform values this page changes, kept in settings
        /// under SavedTransformFront or SavedTransformBack. Rotation and skew are not carried over,
        /// so after a reload they come back as whatever the transform already held.
        /// </summary>
        public class SerializableTransform
        {
            public double CenterX { get; set; }
            public double CenterY { get; set; }
            public double ScaleX { get; set; }
            public double ScaleY { get; set; }
            public double TranslateX { get; set; }
            public double TranslateY { get; set; }
        }
        #endregion

        #region メイン処理
        // コンストラクタ
        public MainPage()
        {
            InitializeComponent();
            
            //ライトテーマとダークテーマで画像を変更
            if ((Visibility)Resources["PhoneLightThemeVisibility"] == System.Windows.Visibility.Visible)
            {
                // The icon set is picked from the PhoneLightThemeVisibility resource once, when
                // the page is constructed; the images are not swapped again while this page object
                // lives.
                icons.FolderIcon = new BitmapImage(new Uri("Icons/folder.light.png", UriKind.Relative));
                icons.ClearIcon = new BitmapImage(new Uri("Icons/cancel.light.png", UriKind.Relative));
                icons.MinusIcon = new BitmapImage(new Uri("Icons/minus.light.png", UriKind.Relative));
                icons.AddIcon = new BitmapImage(new Uri("Icons/add.light.png", UriKind.Relative));
                icons.FlipIcon = new BitmapImage(new Uri("Icons/flip.light.png", UriKind.Relative));
                icons.SettingIcon = new BitmapImage(new Uri("Icons/settings.light.png", UriKind.Relative));
                icons.CaptureIcon = new BitmapImage(new Uri("Icons/lightning.light.png", UriKind.Relative));
                icons.PinIcon = new BitmapImage(new Uri("Icons/pin.light.png", UriKind.Relative));
            }
            else
            {
                icons.FolderIcon = new BitmapImage(new Uri("Icons/folder.dark.png", UriKind.Relative));
                icons.ClearIcon = new BitmapImage(new Uri("Icons/cancel.dark.png", UriKind.Relative));
                icons.MinusIcon = new BitmapImage(new Uri("Icons/minus.dark.png", UriKind.Relative));
                icons.AddIcon = new BitmapImage(new Uri("Icons/add.dark.png", UriKind.Relative));
                icons.FlipIcon = new BitmapImage(new Uri("Icons/flip.dark.png", UriKind.Relative));
                icons.SettingIcon = new BitmapImage(new Uri("Icons/settings.dark.png", UriKind.Relative));
                icons.CaptureIcon = new BitmapImage(new Uri("Icons/lightning.dark.png", UriKind.Relative));
                icons.PinIcon = new BitmapImage(new Uri("Icons/pin.dark.png", UriKind.Relative));
            }

            // Starting state before any photo is known: clear, capture, flip and settings look
            // dimmed. tsMode is set unchecked before its handlers are attached below, so this
            // assignment runs no mode logic; OnNavigatedTo later sets the real mode after the
            // handlers exist.
            btnClear.IsEnabled = false;
            btnCapture.IsEnabled = false;
            icons.ClearOpacity = 0.3;
            icons.CaptureOpacity = 0.3;
            icons.FlipOpacity = 0.3;
            icons.SettingOpacity = 0.3;
            spVector.Visibility = System.Windows.Visibility.Collapsed;
            tsMode.IsChecked = false;
            SetPinIcon();

            // アイコンのデータを DataContext に指定
            this.DataContext = icons;
            
            // リストボックスの ItemsSource に ObservableCollection を指定
            this.lbApp.ItemsSource = AppList;

            // Only the three radio labels are replaced here, and only for ja-JP; other cultures
            // keep the labels defined in the page markup.
            if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
            {
                rdoDisplayNone.Content = "表示しない";
                rdoDisplayFront.Content = "タイル表面に表示";
                rdoDisplayBack.Content = "タイル裏面に表示";
            }

            // コントロールのイベントをオーバーライド
            imgAbout.Hold += imgAbout_Hold;
            // btnMinus and btnAdd share one handler that tells them apart by sender. The eight pin
            // buttons share btnPin_Tap, which reads the region from the button name. tsMode uses
            // one handler for both Checked and Unchecked.
            imgAbout.DoubleTap += imgAbout_DoubleTap;
            this.btnPicture.Tap += btnPicture_Tap;
            this.btnClear.Tap += btnClear_Tap;
            this.btnClear.Hold += btnClear_Hold;
            this.btnMinus.Tap += btnSelect_Tap;
            this.btnAdd.Tap += btnSelect_Tap;
            this.btnFlip.Tap += btnFlip_Tap;
            this.btnCapture.Tap += btnCapture_Tap;
            this.tsMode.Checked += tsMode_Checked;
            this.tsMode.Unchecked += tsMode_Checked;
            this.rdoDisplayNone.Checked += rdoDisplay_Checked;
            this.rdoDisplayFront.Checked += rdoDisplay_Checked;
            this.rdoDisplayBack.Checked += rdoDisplay_Checked;
            this.txtTitle.TextChanged += txtTitle_TextChanged;
            this.lbApp.SelectionChanged += lbApp_SelectionChanged;
            this.btnSettingOk.Tap += btnSettingOk_Tap;
            this.btnSettingCancel.Tap += btnSettingCancel_Tap;
            this.btnL1.Tap += btnPin_Tap;
            this.btnR1.Tap += btnPin_Tap;
            this.btnL2.Tap += btnPin_Tap;
            this.btnR2.Tap += btnPin_Tap;
            this.btnL3.Tap += btnPin_Tap;
            this.btnR3.Tap += btnPin_Tap;
            this.btnL4.Tap += btnPin_Tap;
            this.btnR4.Tap += btnPin_Tap;
            this.ApplicationTitle.DoubleTap += ApplicationTitle_DoubleTap;
        }
        #endregion

#region イベントハンドラ

        /// <summary>
        /// Runs in four stages: launch a tile's target app and quit, play the hand-dependent layout
        /// animations, import a picture passed by token, then reload stored photos and transforms
        /// and set button states. App launching and the pin-out animation happen only for
        /// NavigationMode.New, so returning from AboutPage or a chooser only redoes the later
        /// stages.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //Windows Phone 8では標準のギャラリーとファイラーが利用可能になったため、
            //ギャラリーからの起動はほとんど使われていない。
            //少なくとも、最初から呼び出されることはない。
            //Phone 7.0は非対応とする。

            if (NavigationMode.New == e.NavigationMode)
            {
                // タイルから起動された場合は、対応するアプリを起動する
                if (NavigationContext.QueryString.ContainsKey("app"))
                {
                    // The app parameter comes from the tile URI built by CreateTile. A value that
                    // is not an integer, or an Id without a case such as 0, falls through and the
                    // page loads normally.
                    var appStr = NavigationContext.QueryString["app"];
                    int appId;
                    if (Int32.TryParse(appStr, out appId))
                    {
                        try
                        {
                            // Each case shows one launcher or chooser, pauses the thread briefly
                            // and calls App.Quit, so for these Ids the page is never shown.
                            switch (appId)
                            {
                                case 1:
                                    EmailComposeTask mt = new EmailComposeTask();
                                    mt.Show();
                                    Thread.Sleep(1000); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 2:
                                    WebBrowserTask wbt = new WebBrowserTask();
                                    wbt.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 3:
                                    BingMapsTask bmt = new BingMapsTask();
                                    bmt.Center = new GeoCoordinate(35.44, 139.63); //横浜駅
                                    bmt.ZoomLevel = 4;
                                    bmt.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 4:
                                    MarketplaceHubTask mht = new MarketplaceHubTask();
                                    mht.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 6:
                                    SmsComposeTask smst = new SmsComposeTask();
                                    smst.Show();
                                    Thread.Sleep(1000); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 7:
                                    ShareStatusTask sst = new ShareStatusTask();
                                    sst.Show();
                                    Thread.Sleep(1000); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 8:
                                    WebBrowserTask wbt2 = new WebBrowserTask();
                                    wbt2.Uri = new Uri("http://www.google.com/");
                                    wbt2.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 9:
                                    ConnectionSettingsTask cst9 = new ConnectionSettingsTask();
                                    cst9.ConnectionSettingsType = ConnectionSettingsType.AirplaneMode;
                                    cst9.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 10:
                                    ConnectionSettingsTask cst10 = new ConnectionSettingsTask();
                                    cst10.ConnectionSettingsType = ConnectionSettingsType.Bluetooth;
                                    cst10.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 11:
                                    ConnectionSettingsTask cst11 = new ConnectionSettingsTask();
                                    cst11.ConnectionSettingsType = ConnectionSettingsType.Cellular;
                                    cst11.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                                case 12:
                                    ConnectionSettingsTask cst12 = new ConnectionSettingsTask();
                                    cst12.ConnectionSettingsType = ConnectionSettingsType.WiFi;
                                    cst12.Show();
                                    Thread.Sleep(100); // 起動完了を待つ?
                                    App.Quit();
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An App.QuitException is rethrown unchanged. Any other error is shown
                            // with its full text and replaced by a new exception carrying the app
                            // Id. In both cases nothing after this block runs.
                            if (!(ex is App.QuitException))
                            {
                                MessageBox.Show(ex.ToString(), "启动出错...        ", MessageBoxButton.OK);
                                throw new Exception(string.Format("启动出错 - Id:{0}        ", appId));
                            }
                            throw;
                        }
                    }
                }
            }
            base.OnNavigatedTo(e);

            //左手か右手かで分かれる
            if (IsLeftHand)
            {
                // Left-hand mode replays the left-hand layout animation on every arrival. The
                // settings panel's out-animation plays only on a fresh navigation, using sbPinOut
                // for left-hand and sbPinOutLeft otherwise, the same pairing that OpenSetting and
                // CloseSetting use.
                sbLeftHand.Begin();
                if (NavigationMode.New == e.NavigationMode)
                {
                    sbPinOut.Begin();
                }
            }
            else
            {
                if (NavigationMode.New == e.NavigationMode)
                {
                    sbPinOutLeft.Begin();
                }
            }

            // Setting IsChecked raises tsMode_Checked only when the value actually changes, and
            // that handler reapplies the mode's button states. When the stored mode is Cut the box
            // is already unchecked and no event fires, so the block further down sets the capture
            // button itself.
            tsMode.IsChecked = (CurrentMode == Modes.Tile);

            // 切り抜き対象の画像注入
            {
                // A token query parameter imports a picture from the media library into the front
                // side. The old front file is deleted and the front transform reset to scale 1 and
                // offset 0 first. A new ImageId is always made here, even when a back photo
                // exists, so the new front does not share an id with that back.
                if (NavigationContext.QueryString.ContainsKey("token"))
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(ImageFilenameFront))
                        {
                            store.DeleteFile(ImageFilenameFront);
                        }
                        transform.ScaleX = transform.ScaleY = 1;
                        transform.TranslateX = transform.TranslateY = 0;
                        SaveTransformFront(transform);
                    }
                    try
                    {
                        MediaLibrary ml = new MediaLibrary();
                        Picture p = ml.GetPictureFromToken(NavigationContext.QueryString["token"]);
                        Stream stream = p.GetImage();

                        {
                            // The id is the local time to the millisecond, a dash and a GUID with
                            // its dashes removed: a 17-digit timestamp followed by 32 hex digits,
                            // so ids from separate loads do not repeat.
                            ImageId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + System.Guid.NewGuid().ToString().Replace("-", "");
                        }
                        var fileName = @"/Images/" + ImageId + ImageExtFront;
                        ImageFilenameFront = fileName;
                        // 画像ファイルをローカルに保存
                        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (!store.DirectoryExists(ImageFolder))
                            {
                                store.CreateDirectory(ImageFolder);
                            }
                            using (var fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, store))
                            {
                                // Rewinding matters because CopyTo copies only from the current
                                // position onward, and the stream may already have been read.
                                stream.Position= 0;
                                stream.CopyTo(fileStream);
                                fileStream.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    finally
                    {
                        // Removing the token in finally, whether or not the import worked, keeps a
                        // later return to this page from importing the same picture again.
                        NavigationContext.QueryString.Remove("token");
                    }
                }
            }
            
            // 読み込み
            if (ImageFilenameFront != "")
            {
                // PictureFront reads the stored file afresh and returns null when it is missing. A
                // stale file name therefore leaves the image empty but still enables the clear
                // button below.
                imgPhoto.Source = PictureFront;
                // GetTransformFront fills the existing transform from settings and returns that
                // same object; if nothing was saved, the current values stay.
                transform = GetTransformFront(transform);
            }
            if (ImageFilenameBack != "")
            {
                imgPhotoBack.Source = PictureBack;
                transformBack = GetTransformBack(transformBack);
            }

            // Clear is enabled if either side has a stored file name. Capture is enabled only in
            // Cut mode and only when the side now facing the user has one, since ExecuteCut
            // renders just that side.
            if (ImageFilenameFront != "" || ImageFilenameBack != "")
            {
                btnClear.IsEnabled = true;
                icons.ClearOpacity = 1.0;
                if (CurrentMode == Modes.Cut)
                {
                    if ((IsFront && ImageFilenameFront != "") || (!IsFront && ImageFilenameBack != ""))
                    {
                        btnCapture.IsEnabled = true;
                        icons.CaptureOpacity = 1.0;
                    }
                    else
                    {
                        btnCapture.IsEnabled = false;
                        icons.CaptureOpacity = 0.3;
                    }
                }
                else
                {
                    btnCapture.IsEnabled = false;
                    icons.CaptureOpacity = 0.3;
                }
            }

            // Assigning the property to itself reruns its setter, which resubscribes the photo
            // gesture handlers to match the stored lock state. Because the stored value equals the
            // new one, the lock message animation does not play.
            IsLocked = IsLocked;
            // SetActiveTiles repaints the region borders from the stored count and then refreshes
            // the pin buttons through SetPinIcon.
            SetActiveTiles();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        //ロック状態をトグル
        private void imgAbout_Hold(object sender, GestureEventArgs e)
        {
            // The IsLocked setter handles the gesture handlers, the icon rotation and the message,
            // so toggling the flag is all that is needed.
            IsLocked = !IsLocked;
        }

        //このアプリについて画面へ遷移
        private void imgAbout_DoubleTap(object sender, GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        private void ApplicationTitle_DoubleTap(object sender, GestureEventArgs e)
        {
            // The animation is chosen from the old value, so it moves toward the hand being
            // switched to, and only then is the flipped setting stored.
            if (IsLeftHand)
            {
                sbRightHand.Begin();
            }
            else
            {
                sbLeftHand.Begin();
            }

            IsLeftHand = !IsLeftHand;
        }

        //写真をギャラリーから読み込む
        private void btnPicture_Tap(object sender, GestureEventArgs e)
        {
            LoadPicture();
        }

        //初期化
        private void btnClear_Tap(object sender, GestureEventArgs e)
        {
            // Confirmation is asked in the UI language, and Cancel returns before anything is
            // deleted or changed.
            if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
            {
                if (MessageBox.Show("ロードされている画像をクリアします。\nよろしいですか？", "確認", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            else
            {
                if (MessageBox.Show("正在初始化已载入的图片.                   \n你确定吗?        ", "确认          ", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // Clearing always returns to the front view. The reverse flip animation plays and the
            // colours that IsFront reads are swapped, so IsFront is true afterwards.
            if (IsFront == false)
            {
                sbFlipBack.Begin();
                tbFront.Foreground = (Brush)Resources["PhoneForegroundBrush"];
                tbBack.Foreground = (Brush)Resources["PhoneSubtleBrush"];
            }

            // Both stored originals are deleted and both transforms reset to scale 1 and offset 0.
            // The transform entries saved here are removed again, along with both file names, in
            // the next block, so settings end up holding none of these four keys.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(ImageFilenameFront))
                {
                    store.DeleteFile(ImageFilenameFront);
                }
                if (store.FileExists(ImageFilenameBack))
                {
                    store.DeleteFile(ImageFilenameBack);
                }
                transform.ScaleX = transform.ScaleY = 1;
                transform.TranslateX = transform.TranslateY = 0;
                SaveTransformFront(transform);
                transformBack.ScaleX = transformBack.ScaleY = 1;
                transformBack.TranslateX = transformBack.TranslateY = 0;
                SaveTransformBack(transformBack);
            }

            {
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameFront"))
                {
                    setting.Remove("ImageFilenameFront");
                }
                if (setting.Contains("ImageFilenameBack"))
                {
                    setting.Remove("ImageFilenameBack");
                }
                if (setting.Contains("SavedTransformFront"))
                {
                    setting.Remove("SavedTransformFront");
                }
                if (setting.Contains("SavedTransformBack"))
                {
                    setting.Remove("SavedTransformBack");
                }
                imgPhoto.Source = null;
                imgPhotoBack.Source = null;

                // The region count goes back to 1, and clear and capture are disabled before
                // SetPinIcon runs. Seeing both images empty, SetPinIcon dims the pin icon and
                // disables every pin button.
                ActiveTileCount = 1;
                SetActiveTiles();

                btnClear.IsEnabled = false;
                btnCapture.IsEnabled = false;
                icons.ClearOpacity = 0.3;
                icons.CaptureOpacity = 0.3;
                SetPinIcon();
            }
        }

        //表示中の面の写真を削除する
        private void btnClear_Hold(object sender, GestureEventArgs e)
        {
            //表面か裏面を削除
            if ((IsFront && imgPhoto.Source == null) || (!IsFront && imgPhotoBack.Source == null))
            {
                // Nothing happens when the visible side has no picture, judged by that image's
                // source rather than by the stored file name.
                return;
            }
            // A new context menu is built on each hold. Its header names the side only in Tile
            // mode, because only Tile mode lets the user flip between sides.
            ContextMenu ctm = new ContextMenu();
            ctm.RegionOfInterest = new Rect(0, 250, 0, 0);
            ctm.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.Name);
            MenuItem ctmi = new MenuItem() { Header = "clear picture" };
            if (CurrentMode == Modes.Tile)
            {
                if (IsFront)
                {
                    ctmi.Header = "clear front picture";
                }
                else
                {
                    ctmi.Header = "clear back picture";
                }
            }
            // Deletes only the side that is showing: its stored file, its transform reset and
            // saved, its two settings keys, and finally its on-screen image.
            ctmi.Tap += (s, args) =>
            {
                if (IsFront)
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(ImageFilenameFront))
                        {
                            store.DeleteFile(ImageFilenameFront);
                        }
                        transform.ScaleX = transform.ScaleY = 1;
                        transform.TranslateX = transform.TranslateY = 0;
                        SaveTransformFront(transform);
                    }

                    IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                    if (setting.Contains("ImageFilenameFront"))
                    {
                        setting.Remove("ImageFilenameFront");
                    }
                    if (setting.Contains("SavedTransformFront"))
                    {
                        setting.Remove("SavedTransformFront");
                    }
                    imgPhoto.Source = null;
                }
                else
                {
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(ImageFilenameBack))
                        {
                            store.DeleteFile(ImageFilenameBack);
                        }
                        transformBack.ScaleX = transformBack.ScaleY = 1;
                        transformBack.TranslateX = transformBack.TranslateY = 0;
                        SaveTransformBack(transformBack);
                    }

                    IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                    if (setting.Contains("ImageFilenameBack"))
                    {
                        setting.Remove("ImageFilenameBack");
                    }
                    if (setting.Contains("SavedTransformBack"))
                    {
                        setting.Remove("SavedTransformBack");
                    }
                    imgPhotoBack.Source = null;
                }
                // どちらの画像も削除された
                if (imgPhoto.Source == null && imgPhotoBack.Source == null)
                {
                    // With both images gone, every pin button, clear and capture are disabled, the
                    // same end state as a full clear. Otherwise clear is still enabled, so the pin
                    // opacity ends at 1.0.
                    icons.PinOpacity = 0.3;
                    btnL1.IsEnabled = btnR1.IsEnabled = false;
                    btnL2.IsEnabled = btnR2.IsEnabled = false;
                    btnL3.IsEnabled = btnR3.IsEnabled = false;
                    btnL4.IsEnabled = btnR4.IsEnabled = false;
                    btnClear.IsEnabled = false;
                    btnCapture.IsEnabled = false;
                    icons.ClearOpacity = 0.3;
                    icons.CaptureOpacity = 0.3;
                }
                else
                {
                    // どちらかは残った
                    icons.PinOpacity = (btnClear.IsEnabled ? 1.0 : 0.3);
                }
                return;
            };
            ctm.Items.Add(ctmi);
            ctm.IsOpen = true;
        }

        //リアルタイムモードと通常モードをトグル切り替え
        private void tsMode_Checked(object sender, RoutedEventArgs e)
        {
            // Tile mode enables flipping between sides, disables capture and shows the region
            // markers. In trial mode it only dims the count buttons and label; the count itself is
            // forced to 1 by SetActiveTiles further down.
            if (tsMode.IsChecked == true)
            {
                CurrentMode = Modes.Tile;
                //ページ裏表切り替え可能
                btnFlip.IsEnabled = true;
                icons.FlipOpacity = 1.0;
                //切り抜きボタン無効
                btnCapture.IsEnabled = false;
                icons.CaptureOpacity = 0.3;
                //三角マーク表示
                spVector.Visibility = System.Windows.Visibility.Visible;
                // 試用版(無課金時)の場合は、タイル数選択不可
                if ((Application.Current as App).IsTrial)
                {
                    btnAdd.Opacity = 0.3;
                    btnMinus.Opacity = 0.3;
                    tbTiles.Opacity = 0.3;
                }
            }
            else
            {
                // Cut mode cuts only the visible side, so capture depends on that side's stored
                // file name. Flipping is disabled, which leaves the user on whichever side was
                // showing.
                CurrentMode = Modes.Cut;
                if ((IsFront && ImageFilenameFront != "") || (!IsFront && ImageFilenameBack != ""))
                {
                    btnCapture.IsEnabled = true;
                    icons.CaptureOpacity = 1.0;
                }
                else
                {
                    btnCapture.IsEnabled = false;
                    icons.CaptureOpacity = 0.3;
                }
                //ページ裏表切り替え不可
                btnFlip.IsEnabled = false;
                icons.FlipOpacity = 0.3;
                //歯車マーク無効
                icons.SettingOpacity = 0.3;
                //三角マーク非表示
                spVector.Visibility = System.Windows.Visibility.Collapsed;
                if ((Application.Current as App).IsTrial)
                {
                    btnAdd.Opacity = 1.0;
                    btnMinus.Opacity = 1.0;
                    tbTiles.Opacity = 1.0;
                }
            }
            
            // 試用版(無課金時)の場合は、リアルタイムへ移行する際は強制的に１枚だけ
            if ((Application.Current as App).IsTrial && CurrentMode == Modes.Tile)
            {
                // Trial users entering Tile mode go through SetActiveTiles, which resets the count
                // to 1, repaints and then calls SetPinIcon. Every other case only refreshes the
                // pin buttons.
                SetActiveTiles();
            }
            else
            {
                SetPinIcon();
            }
        }

        //ページ裏表切り替え
        private void btnFlip_Tap(object sender, GestureEventArgs e)
        {
            // IsFront is derived from tbFront's colour, so swapping the two label colours is what
            // actually changes the side; the storyboards only animate the view.
            if (IsFront)
            {
                sbFlip.Begin();
                tbBack.Foreground = (Brush)Resources["PhoneForegroundBrush"];
                tbFront.Foreground = (Brush)Resources["PhoneSubtleBrush"];
            }
            else
            {
                sbFlipBack.Begin();
                tbFront.Foreground = (Brush)Resources["PhoneForegroundBrush"];
                tbBack.Foreground = (Brush)Resources["PhoneSubtleBrush"];
            }
        }

        //枚数選択
        private void btnSelect_Tap(object sender, GestureEventArgs e)
        {
            // Steps the count by one and wraps around: minus from 1 gives 0, which becomes 8, and
            // plus from 8 gives 9, which becomes 1. Each step goes straight to settings through
            // ActiveTileCount.
            int diff = 1;
            if ((sender as Button) == btnMinus)
            {
                diff = -1;
            }
            ActiveTileCount += diff;
            if (ActiveTileCount < 1)
            {
                ActiveTileCount = 8;
            }
            if (ActiveTileCount > 8)
            {
                ActiveTileCount = 1;
            }
            
            SetActiveTiles();
        }

        /// <summary>
        /// Paints the region borders so that the first N regions in the order L1, R1, L2, R2, L3,
        /// R3, L4, R4 are transparent and the rest use the phone background brush. N = 3, for
        /// example, leaves L1, R1 and L2 transparent. L1 is not repainted here. SetPinIcon and
        /// ExecuteCut read selection back from these backgrounds.
        /// </summary>
        private void SetActiveTiles()
        {
            // 試用版(無課金時)の場合は、リアルタイムの選択枚数固定
            if ((Application.Current as App).IsTrial && CurrentMode == Modes.Tile)
            {
                // In trial Tile mode the stored count is overwritten with 1, and it stays 1 after
                // switching back to Cut mode until the user changes it.
                ActiveTileCount = 1;
            }

            // A stored count outside 1 to 8 matches no case and leaves the borders as they were.
            switch (ActiveTileCount)
            {
                case 1:
                    bdR1.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL2.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR2.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 2:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR2.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 3:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 4:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = new SolidColorBrush(Colors.Transparent);
                    bdL3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 5:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = new SolidColorBrush(Colors.Transparent);
                    bdL3.Background = new SolidColorBrush(Colors.Transparent);
                    bdR3.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 6:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = new SolidColorBrush(Colors.Transparent);
                    bdL3.Background = new SolidColorBrush(Colors.Transparent);
                    bdR3.Background = new SolidColorBrush(Colors.Transparent);
                    bdL4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 7:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = new SolidColorBrush(Colors.Transparent);
                    bdL3.Background = new SolidColorBrush(Colors.Transparent);
                    bdR3.Background = new SolidColorBrush(Colors.Transparent);
                    bdL4.Background = new SolidColorBrush(Colors.Transparent);
                    bdR4.Background = (Brush)Resources["PhoneBackgroundBrush"];
                    break;
                case 8:
                    bdR1.Background = new SolidColorBrush(Colors.Transparent);
                    bdL2.Background = new SolidColorBrush(Colors.Transparent);
                    bdR2.Background = new SolidColorBrush(Colors.Transparent);
                    bdL3.Background = new SolidColorBrush(Colors.Transparent);
                    bdR3.Background = new SolidColorBrush(Colors.Transparent);
                    bdL4.Background = new SolidColorBrush(Colors.Transparent);
                    bdR4.Background = new SolidColorBrush(Colors.Transparent);
                    break;
            }
            SetPinIcon();
        }

        //ピンボタンの表示と有効状態を設定
        private void SetPinIcon()
        {
            // In Tile mode a pin button is shown for each region whose border colour is
            // transparent, which means it was selected. The border must hold a SolidColorBrush for
            // the cast to succeed. In Cut mode all pin buttons are hidden.
            if (CurrentMode == Modes.Tile)
            {
                //選択中のタイルだけピンボタンを表示
                btnL1.Visibility = ((SolidColorBrush)bdL1.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnR1.Visibility = ((SolidColorBrush)bdR1.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnL2.Visibility = ((SolidColorBrush)bdL2.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnR2.Visibility = ((SolidColorBrush)bdR2.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnL3.Visibility = ((SolidColorBrush)bdL3.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnR3.Visibility = ((SolidColorBrush)bdR3.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnL4.Visibility = ((SolidColorBrush)bdL4.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnR4.Visibility = ((SolidColorBrush)bdR4.Background).Color == Colors.Transparent ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                btnL1.Visibility = btnR1.Visibility = System.Windows.Visibility.Collapsed;
                btnL2.Visibility = btnR2.Visibility = System.Windows.Visibility.Collapsed;
                btnL3.Visibility = btnR3.Visibility = System.Windows.Visibility.Collapsed;
                btnL4.Visibility = btnR4.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Pin buttons end up enabled only when at least one side has an image and the clear
            // button is enabled. PinOpacity carries that result, and the test against 0.3 below
            // turns it into IsEnabled.
            if (imgPhoto.Source == null && imgPhotoBack.Source == null)
            {
                icons.PinOpacity = 0.3;
            }
            else
            {
                icons.PinOpacity = (btnClear.IsEnabled ? 1.0 : 0.3);
            }

            if (icons.PinOpacity > 0.3)
            {
                btnL1.IsEnabled = btnR1.IsEnabled = btnClear.IsEnabled;
                btnL2.IsEnabled = btnR2.IsEnabled = btnClear.IsEnabled;
                btnL3.IsEnabled = btnR3.IsEnabled = btnClear.IsEnabled;
                btnL4.IsEnabled = btnR4.IsEnabled = btnClear.IsEnabled;
            }
            else
            {
                btnL1.IsEnabled = btnR1.IsEnabled = false;
                btnL2.IsEnabled = btnR2.IsEnabled = false;
                btnL3.IsEnabled = btnR3.IsEnabled = false;
                btnL4.IsEnabled = btnR4.IsEnabled = false;
            }
        }

        //タイル表示設定の画面へ移動
        private void btnPin_Tap(object sender, GestureEventArgs e)
        {
            // The button name without its btn prefix is the region name; btnR2, for example, gives
            // R2, which GetNumber turns into 4. An unrecognised name falls back to tile 1.
            var btn = (sender as Button);
            string num = btn.Name.Replace("btn", "");
            
            CurrentTileNumber = GetNumber(num);

            // Both canvases are shrunk to one 173 by 173 region, and the side not currently
            // showing is made opaque, so each can be rendered into a tile-sized bitmap. The
            // finally block restores the 382 by 764 size and hides that side again.
            try
            {
                //Canvasを写真サイズに変更して、保存して、元に戻す
                if (IsFront == false)
                {
                    cvPhoto.Opacity = 1;
                }
                cvPhoto.Width = 173;
                cvPhoto.Height = 173;
                cvPhoto.Arrange(new Rect(0, 0, 173, 173));
                cvPhoto.UpdateLayout();
                if (IsFront == true)
                {
                    cvPhotoBack.Opacity = 1;
                }
                cvPhotoBack.Width = 173;
                cvPhotoBack.Height = 173;
                cvPhotoBack.Arrange(new Rect(0, 0, 173, 173));
                cvPhotoBack.UpdateLayout();

                // Each region's position is negated into the translation so that rendering starts
                // at that region's top-left corner. Columns sit at x 12 and 197 and rows at y 12,
                // 197, 382 and 567, a step of 185; tile 6 (R3), for example, renders from (197,
                // 382).
                CompositeTransform tr = new CompositeTransform();
                tr.ScaleX = tr.ScaleY = 1;
                switch (CurrentTileNumber)
                {
                    case 1:
                        tr.TranslateX = -12;
                        tr.TranslateY = -12;
                        break;
                    case 2:
                        tr.TranslateX = -197;
                        tr.TranslateY = -12;
                        break;
                    case 3:
                        tr.TranslateX = -12;
                        tr.TranslateY = -197;
                        break;
                    case 4:
                        tr.TranslateX = -197;
                        tr.TranslateY = -197;
                        break;
                    case 5:
                        tr.TranslateX = -12;
                        tr.TranslateY = -382;
                        break;
                    case 6:
                        tr.TranslateX = -197;
                        tr.TranslateY = -382;
                        break;
                    case 7:
                        tr.TranslateX = -12;
                        tr.TranslateY = -567;
                        break;
                    case 8:
                        tr.TranslateX = -197;
                        tr.TranslateY = -567;
                        break;
                }
                
                // SaveTileImage writes the front and back tile images under the region name. An
                // error there is shown in a message, and OpenSetting still runs afterwards.
                SaveTileImage(cvPhoto, cvPhotoBack, tr, num);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                //元に戻す
                if (IsFront)
                {
                    cvPhotoBack.Opacity = 0;
                }
                else
                {
                    cvPhoto.Opacity = 0;
                }
                cvPhoto.Width = 382;
                cvPhoto.Height = 764;
                cvPhotoBack.Width = 382;
                cvPhotoBack.Height = 764;
            }

            //設定画面へ
            OpenSetting();
        }

        //画像で表示
        private void DisplayTile()
        {
            //Tileの画像
            string fileName = GetFilename(CurrentTileNumber);
            // Loads this region's tile images from the shared folder into the preview. A missing
            // file leaves that preview side with a null source and an accent-brush background.
            // CreateOptions None makes each bitmap decode during SetSource, while the stream is
            // still open.
            BitmapImage ri = new BitmapImage();
            BitmapImage ri2 = new BitmapImage();
            ri.CreateOptions = BitmapCreateOptions.None;
            ri2.CreateOptions = BitmapCreateOptions.None;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(TileFolder + ImageId + "-" + fileName + ImageExtFront))
                {
                    using (var imageStream = store.OpenFile(TileFolder + ImageId + "-" + fileName + ImageExtFront, FileMode.Open, FileAccess.Read))
                    {
                        ri.SetSource(imageStream);
                    }
                }
                else
                {
                    ri = null;
                }
                tileSettingTile.imgFront.Source = ri;
                if (ri == null)
                {
                    // 画像がない場合はアクセントカラーの背景にする
                    tileSettingTile.gdFront.Background = (Brush)Resources["PhoneAccentBrush"];
                }
                if (store.FileExists(TileFolder + ImageId + "-" + fileName + ImageExtBack))
                {
                    using (var imageStream = store.OpenFile(TileFolder + ImageId + "-" + fileName + ImageExtBack, FileMode.Open, FileAccess.Read))
                    {
                        ri2.SetSource(imageStream);
                    }
                }
                else
                {
                    ri2 = null;
                }
                tileSettingTile.imgBack.Source = ri2;
                if (ri2 == null)
                {
                    // 画像がない場合はアクセントカラーの背景にする
                    tileSettingTile.gdBack.Background = (Brush)Resources["PhoneAccentBrush"];
                }
            }

            //TileのApp
            lbApp.SelectedIndex = 0;
            //両方選択されているが、表示が変則的になるので逆にする
            rdoDisplayBack.IsChecked = true;
            // The index was just set to 0, so the else branch runs and the title box is emptied
            // each time the settings panel opens.
            if (lbApp.SelectedIndex > 0)
            {
                if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                {
                    txtTitle.Text = (lbApp.SelectedItem as TargetApp).NameJapanese;
                }
                else
                {
                    txtTitle.Text = (lbApp.SelectedItem as TargetApp).Name;
                }
            }
            else
            {
                txtTitle.Text = "";
            }

            tileSettingTile.ResetAnimation();
        }

        /// <summary>
        /// All three radios share this handler, which mirrors the choice into the preview tile's
        /// TitleVisibility. The title box is enabled only while a real app is selected, and the
        /// None choice always disables it.
        /// </summary>
        private void rdoDisplay_Checked(object sender, RoutedEventArgs e)
        {
            //表面設定
            if (rdoDisplayFront.IsChecked == true)
            {
                tileSettingTile.TitleVisibility = AnimationTile.TitleVisibilities.DisplayOnFront;
                if (lbApp.SelectedIndex > 0)
                {
                    txtTitle.IsEnabled = true;
                }
            }
            else if (rdoDisplayBack.IsChecked == true)
            {
                tileSettingTile.TitleVisibility = AnimationTile.TitleVisibilities.DisplayOnBack;
                if (lbApp.SelectedIndex > 0)
                {
                    txtTitle.IsEnabled = true;
                }
            }
            else
            {
                tileSettingTile.TitleVisibility = AnimationTile.TitleVisibilities.NotDisplay;
                txtTitle.IsEnabled = false;
            }
        }

        private void txtTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit updates the preview title. CreateTile later reads the text from txtTitle,
            // not from the preview.
            tileSettingTile.Title = txtTitle.Text;
        }
        
        private void lbApp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Records the chosen app for the region being set up. An index of -1, meaning no
            // selection, stores 0; otherwise the Id whose Order equals the index is stored, so
            // index 8, for example, gives Id 9.
            if (lbApp.SelectedIndex < 0)
            {
                TileInfo[CurrentTileNumber - 1] = 0;
            }
            else
            {
                TileInfo[CurrentTileNumber - 1] = (from x in AppList where x.Order == lbApp.SelectedIndex select x.Id).First();
            }

            //アプリ選択時は、表示ラジオボタンがアクティブにする
            if (lbApp.SelectedIndex > 0)
            {
                // Choosing a real app enables the display radios and fills the title with the
                // app's name in the UI language; the title box is enabled unless None is checked.
                // Choosing index 0 disables the radios and the box and empties the title.
                rdoDisplayNone.IsEnabled = rdoDisplayFront.IsEnabled = rdoDisplayBack.IsEnabled = true;
                if (rdoDisplayNone.IsChecked == false)
                {
                    txtTitle.IsEnabled = true;
                }
                if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                {
                    txtTitle.Text = (lbApp.SelectedItem as TargetApp).NameJapanese;
                }
                else
                {
                    txtTitle.Text = (lbApp.SelectedItem as TargetApp).Name;
                }
            }
            else
            {
                rdoDisplayNone.IsEnabled = rdoDisplayFront.IsEnabled = rdoDisplayBack.IsEnabled = false;
                txtTitle.IsEnabled = false;
                txtTitle.Text = "";
            }            
        }

        //OKフィールドボタン押下
        private void btnSettingOk_Tap(object sender, GestureEventArgs e)
        {
            //タイトルなし
            string title = "";
            //表示しないが選択されていなければタイトルを使う
            if (rdoDisplayNone.IsChecked != true)
            {
                // With None checked the title stays empty. CreateTile then checks the radios again
                // to decide whether the text goes on the front or the back of the tile.
                title = txtTitle.Text;
            }
            CreateTile(GetFilename(CurrentTileNumber), title);
        }

        //cancelフィールドボタン押下
        private void btnSettingCancel_Tap(object sender, GestureEventArgs e)
        {
            CloseSetting();
        }

        //設定画面表示
        private void OpenSetting()
        {
            // Shows the settings panel with the animation for the current hand, fades the main
            // page to 0.2 and stops it from taking touches, then fills the panel through
            // DisplayTile. CloseSetting undoes each of these steps in the same order.
            if (IsLeftHand)
            {
                sbPinIn.Begin();
            }
            else
            {
                sbPinInLeft.Begin();
            }
            ContentPanel.Opacity = 0.2;
            TitlePanel.Opacity = 0.2;
            ContentPanel.IsHitTestVisible = false;
            TitlePanel.IsHitTestVisible = false;
            imgAbout.IsHitTestVisible = false;

            DisplayTile();
        }

        //設定画面非表示
        private void CloseSetting()
        {
            if (IsLeftHand)
            {
                sbPinOut.Begin();
            }
            else
            {
                sbPinOutLeft.Begin();
            }
            ContentPanel.Opacity = 1.0;
            TitlePanel.Opacity = 1.0;
            ContentPanel.IsHitTestVisible = true;
            TitlePanel.IsHitTestVisible = true;
            imgAbout.IsHitTestVisible = true;
        }

        //切り抜き実行
        private void btnCapture_Tap(object sender, GestureEventArgs e)
        {
            //ファイルが作成されます、削除する場合は既存の写真アルバムから削除してください
            //切り抜きのＮ枚を実行します、よろしいですか

            if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
            {
                // The prompt reports the stored region count, and Cancel returns with nothing
                // saved.
                if (MessageBox.Show(string.Format("{0}枚の画像ファイルを作成します。\nよろしいですか？", ActiveTileCount), "確認", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            else
            {
                if (MessageBox.Show(string.Format("裁切到 {0} 张图片.              \n你确定吗?        ", ActiveTileCount), "确认          ", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            
            ExecuteCut();
        }

        //切り抜き実行・実作業
        private void ExecuteCut()
        {
            //Canvasを写真サイズに変更して、保存して、元に戻す
            gdProgress.Visibility = System.Windows.Visibility.Visible;
            // The page is disabled and the picture dimmed while the progress panel shows. The
            // finally block inside the queued work restores all three whether or not saving fails.
            this.IsEnabled = false;
            gdPicture.Opacity = 0.1;

            Canvas cv;
            // Only the visible side's canvas is cut.
            if (IsFront)
            {
                cv = cvPhoto;
            }
            else
            {
                cv = cvPhotoBack;
            }

            // Queuing the work through Dispatcher.BeginInvoke lets this method return first, so
            // the progress and disabled state set above are applied before rendering starts.
            Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    cv.Width = 173;
                    cv.Height = 173;
                    cv.Arrange(new Rect(0, 0, 173, 173));
                    cv.UpdateLayout();

                    CompositeTransform tr = new CompositeTransform();
                    tr.ScaleX = tr.ScaleY = 1;
                    tr.TranslateX = -12;
                    tr.TranslateY = -12;
                    // L1 is always saved; each other region is saved only when its border is
                    // transparent. One transform is moved to each region's offset, using the same
                    // 12 or 197 column and 12, 197, 382 or 567 row positions as btnPin_Tap.
                    SaveImage(cv, tr, "L1");

                    if ((bdR1.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -197;
                        tr.TranslateY = -12;
                        SaveImage(cv, tr, "R1");
                    }
                    if ((bdL2.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -12;
                        tr.TranslateY = -197;
                        SaveImage(cv, tr, "L2");
                    }
                    if ((bdR2.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -197;
                        tr.TranslateY = -197;
                        SaveImage(cv, tr, "R2");
                    }
                    if ((bdL3.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -12;
                        tr.TranslateY = -382;
                        SaveImage(cv, tr, "L3");
                    }
                    if ((bdR3.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -197;
                        tr.TranslateY = -382;
                        SaveImage(cv, tr, "R3");
                    }
                    if ((bdL4.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -12;
                        tr.TranslateY = -567;
                        SaveImage(cv, tr, "L4");
                    }
                    if ((bdR4.Background as SolidColorBrush).Color == Colors.Transparent)
                    {
                        tr.TranslateX = -197;
                        tr.TranslateY = -567;
                        SaveImage(cv, tr, "R4");
                    }
                    // The completion message reports the stored count rather than counting the
                    // files actually saved.
                    if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                    {
                        MessageBox.Show(string.Format("{0}枚の画像ファイルを\n'保存した写真'アルバムに保存しました。 ", ActiveTileCount), "完了", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show(string.Format("{0} 张图片已保存到'保存的图片'相册中.                         ", ActiveTileCount), "完成      ", MessageBoxButton.OK);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
                finally
                {
                    cv.Width = 382;
                    cv.Height = 764;
                    this.IsEnabled = true;
                    gdProgress.Visibility = System.Windows.Visibility.Collapsed;
                    gdPicture.Opacity = 1;
                }
            });
        }
#endregion

#region メソッド

        #endregion

        #region 補助メソッド

        //タイル番号(int)から対応するファイル名を取得
        private string GetFilename(int num)
        {
            // Maps tile numbers in row order to region names, the inverse of GetNumber: 1 is L1, 2
            // is R1, 3 is L2, and so on up to 8 as R4. Any other number yields L1.
            switch (num)
            {
                case 1: return "L1";
                case 2: return "R1";
                case 3: return "L2";
                case 4: return "R2";
                case 5: return "L3";
                case 6: return "R3";
                case 7: return "L4";
                case 8: return "R4";
                default: return "L1";
            }
        }

        //ファイル名から対応するタイル番号(int)を取得
        private int GetNumber(string filename)
        {
            // Any unrecognised name maps to 1, so an unexpected button name pins region L1.
            switch (filename)
            {
                case "L1": return 1;
                case "R1": return 2;
                case "L2": return 3;
                case "R2": return 4;
                case "L3": return 5;
                case "R3": return 6;
                case "L4": return 7;
                case "R4": return 8;
                default: return 1;
            }
        }

        //Tileのアプリを作成・更新する
        private void CreateTile(string filename, string title)
        {
            // The front title is a single space unless front display is chosen, and the back title
            // is empty unless back display is chosen. With no back photo the back image is an
            // empty relative URI; otherwise both images point at the files SaveTileImage wrote for
            // this region.
            StandardTileData data = new StandardTileData
            {
                Title = (rdoDisplayFront.IsChecked == true) ? title : " ",
                BackTitle = (rdoDisplayBack.IsChecked == true) ? title : "",
                BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + ImageId + "-" + filename + ImageExtFront),
                BackBackgroundImage = (imgPhotoBack.Source == null) ? new Uri("", UriKind.Relative) : new Uri("isostore:/Shared/ShellContent/" + ImageId + "-" + filename + ImageExtBack)
            };

            // The app Id is looked up by list position. The navigation URI then joins the image
            // id, the region and the app, for example /MainPage.xaml?id=<ImageId>-R2&app=6.
            int id = (from x in AppList where x.Order == lbApp.SelectedIndex select x.Id).First();
            Uri uri = new Uri(string.Format("/MainPage.xaml?id={0}&app={1}", ImageId + "-" + filename, id), UriKind.Relative);
            // A tile is replaced, after confirmation, only when an existing tile has exactly this
            // URI. The same region pinned with a different app gives a different URI and therefore
            // a second tile.
            if ((from ShellTile x in ShellTile.ActiveTiles where x.NavigationUri == uri select x).Count() > 0)
            {
                if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                {
                    if (MessageBox.Show("既存のタイルを置き換えます。\nよろしいですか？", "確認", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    if (MessageBox.Show("瓷砖已经存在,原来的瓷砖将被替换.                              \n你确定吗?        ", "确认          ", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                (from ShellTile x in ShellTile.ActiveTiles where x.NavigationUri == uri select x).First().Update(data);
            }
            else
            {
                // The settings panel is closed after both creating and updating a tile, but it
                // stays open when the replacement is cancelled.
                ShellTile.Create(uri, data);
            }

            //設定画面を閉じる
            CloseSetting();
        }

        /// <summary>
        /// For each side, writes a JPEG of that side's canvas rendered through tr when the side has
        /// a stored file name and a loaded image. Otherwise it deletes any earlier tile image for
        /// this region, so a removed side leaves no stale file. File names follow TileFolder +
        /// ImageId + "-" + region + suffix, the names CreateTile and DisplayTile expect.
        /// </summary>
        private void SaveTileImage(Canvas cv, Canvas cvBack, Transform tr, string filename)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (ImageFilenameFront != "")
                {
                    if (imgPhoto.Source != null)
                    {
                        using (var ts = new IsolatedStorageFileStream(TileFolder + ImageId + "-" + filename + ImageExtFront, FileMode.Create, store))
                        {
                            var bmp = new WriteableBitmap(cv, tr);
                            // SaveJpeg writes the rendered bitmap at its own pixel size, with
                            // orientation 0 and quality 100.
                            bmp.SaveJpeg(ts, bmp.PixelWidth, bmp.PixelHeight, 0, 100);
                            ts.Close();
                        }
                    }
                    else
                    {
                        if (store.FileExists(TileFolder + ImageId + "-" + filename + ImageExtFront))
                        {
                            store.DeleteFile(TileFolder + ImageId + "-" + filename + ImageExtFront);
                        }
                    }
                }
                else
                {
                    if (store.FileExists(TileFolder + ImageId + "-" + filename + ImageExtFront))
                    {
                        store.DeleteFile(TileFolder + ImageId + "-" + filename + ImageExtFront);
                    }
                }
                if (ImageFilenameBack != "")
                {
                    if (imgPhotoBack.Source != null)
                    {
                        using (var ts = new IsolatedStorageFileStream(TileFolder + ImageId + "-" + filename + ImageExtBack, FileMode.Create, store))
                        {
                            var bmp = new WriteableBitmap(cvBack, tr);
                            bmp.SaveJpeg(ts, bmp.PixelWidth, bmp.PixelHeight, 0, 100);
                            ts.Close();
                        }
                    }
                    else
                    {
                        if (store.FileExists(TileFolder + ImageId + "-" + filename + ImageExtBack))
                        {
                            store.DeleteFile(TileFolder + ImageId + "-" + filename + ImageExtBack);
                        }
                    }
                }
                else
                {
                    if (store.FileExists(TileFolder + ImageId + "-" + filename + ImageExtBack))
                    {
                        store.DeleteFile(TileFolder + ImageId + "-" + filename + ImageExtBack);
                    }
                }
            }
        }

        //写真アルバムに保存する
        private void SaveImage(Canvas cv, Transform tr, string filename)
        {
            // Renders the canvas through tr into a bitmap, encodes it in memory as a quality-100
            // JPEG, and passes the bytes to MediaLibrary.SavePicture. The picture is named like
            // /<ImageId>-R1-front.jpg, whichever side was cut.
            var wb = new WriteableBitmap(cv, tr);
            using (var destStream = new MemoryStream())
            {
                wb.SaveJpeg(destStream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                using (var ml = new MediaLibrary())
                {
                    //CameraRollフォルダを明示的に指定するとアクセス拒否される
                    ml.SavePicture(@"/" + ImageId + "-" + filename + ImageExtFront, destStream.ToArray());
                }
            }
        }

        //操作開始時の拡大率を記録
        private void imgPhoto_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Records the scale of the touched side when a gesture starts. Both images share this
            // handler and are told apart by sender.
            CompositeTransform tr;
            if (sender == imgPhoto)
            {
                tr = transform;
            }
            else
            {
                tr = transformBack;
            }
            initialScale = tr.ScaleX;
        }

        //ピンチ、ズーム
        private void imgPhoto_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Both images share this handler; sender selects the canvas, image and transform of
            // the touched side.
            Canvas cv;
            Image img;
            CompositeTransform tr;
            if (sender == imgPhoto)
            {
                cv = cvPhoto;
                img = imgPhoto;
                tr = transform;
            }
            else
            {
                cv = cvPhotoBack;
                img = imgPhotoBack;
                tr = transformBack;
            }

            try
            {
                double oldWidth, oldHeight, newWidth, newHeight, canvasWidth, canvasHeight, imageWidth, imageHeight;

                //ズーム
                if (e.DeltaManipulation.Scale.X > 0 && e.DeltaManipulation.Scale.Y > 0)
                {
                    // A pinch reports positive scale factors on both axes. The smaller factor is
                    // applied to both axes so the photo keeps its aspect ratio, and the old size
                    // is measured with ScaleX for both dimensions for the same reason.
                    oldWidth = img.ActualWidth * tr.ScaleX;
                    oldHeight = img.ActualHeight * tr.ScaleX;

                    if (e.DeltaManipulation.Scale.X < e.DeltaManipulation.Scale.Y)
                    {
                        tr.ScaleX *= e.DeltaManipulation.Scale.X;
                        tr.ScaleY *= e.DeltaManipulation.Scale.X;
                    }
                    else
                    {
                        tr.ScaleX *= e.DeltaManipulation.Scale.Y;
                        tr.ScaleY *= e.DeltaManipulation.Scale.Y;
                    }

                    // The scaled width and height must stay between 173, one region, and 4080. A
                    // step that leaves this range is replaced by the limiting scale, and the
                    // handler returns at once, skipping recentring, the bounds checks and the
                    // save. For example, a 300-wide image at scale 0.5 is 150 wide, so its scale
                    // becomes 173 / 300 ≈ 0.577.
                    if (img.ActualWidth * tr.ScaleX < 173.0)
                    {
                        tr.ScaleX = tr.ScaleY = 173.0 / img.ActualWidth;
                        return;
                    }
                    if (img.ActualHeight * tr.ScaleX < 173.0)
                    {
                        tr.ScaleX = tr.ScaleY = 173.0 / img.ActualHeight;
                        return;
                    }
                    if (img.ActualWidth * tr.ScaleX > 4080.0)
                    {
                        tr.ScaleX = tr.ScaleY = 4080.0 / img.ActualWidth;
                        return;
                    }
                    if (img.ActualHeight * tr.ScaleX > 4080.0)
                    {
                        tr.ScaleX = tr.ScaleY = 4080.0 / img.ActualHeight;
                        return;
                    }

                    // Shifting by half the change in size keeps the zoom centred on the image's
                    // middle: a 400-wide image at scale 1 zoomed by 1.1 becomes 440 wide, so
                    // TranslateX drops by 20.
                    newWidth = img.ActualWidth * tr.ScaleX;
                    newHeight = img.ActualHeight * tr.ScaleX;
                    tr.TranslateX += ((oldWidth - newWidth) / 2.0);
                    tr.TranslateY += ((oldHeight - newHeight) / 2.0);
                }
                    
                // ドラッグ移動
                else
                {
                    // Any delta without positive scale factors on both axes is treated as a drag,
                    // which moves the image by the finger movement multiplied by the current
                    // scale.
                    tr.TranslateX += e.DeltaManipulation.Translation.X * tr.ScaleX;
                    tr.TranslateY += e.DeltaManipulation.Translation.Y * tr.ScaleY;
                }

                //Check
                canvasWidth = cv.ActualWidth;
                canvasHeight = cv.ActualHeight;
                imageWidth = img.ActualWidth * tr.ScaleX;
                imageHeight = img.ActualHeight * tr.ScaleY;

                // Keeps part of the image inside the canvas: its right edge stays at least 50 from
                // the left, its left edge stays at least 73 inside the right edge, and both
                // vertical edges keep 48. For example, a 382-wide canvas caps TranslateX at 309,
                // and a 600-wide image holds it at or above -550.
                if (tr.TranslateX + imageWidth < 50.0)
                {
                    tr.TranslateX = 50.0 - imageWidth;
                }
                if (tr.TranslateX > (canvasWidth - 73.0))
                {
                    tr.TranslateX = canvasWidth - 73.0;
                }
                if (tr.TranslateY + imageHeight < 48.0)
                {
                    tr.TranslateY = 48.0 - imageHeight;
                }
                if (tr.TranslateY > (canvasHeight - 48.0))
                {
                    tr.TranslateY = canvasHeight - 48.0;
                }

                // The adjusted transform is saved under whichever side IsFront reports.
                if (IsFront)
                {
                    SaveTransformFront(tr);
                }
                else
                {
                    SaveTransformBack(tr);
                }
            }
            catch
            {
                // Any exception during the adjustment falls back to fitting the image afresh,
                // which also saves the new transform.
                FitImage(cv, img, tr);
            }
        }

        //ダブルタップによる短辺合わせ
        private void imgPhoto_DoubleTap(object sender, GestureEventArgs e)
        {
            Canvas cv;
            Image img;
            CompositeTransform tr;
            if (sender == imgPhoto)
            {
                cv = cvPhoto;
                img = imgPhoto;
                tr = transform;
            }
            else
            {
                cv = cvPhotoBack;
                img = imgPhotoBack;
                tr = transformBack;
            }
            // A double tap on either image refits it, replacing any pan and zoom with the fitted
            // placement.
            FitImage(cv, img, tr);
        }

        //短辺が表示領域に合うように縮小拡大＆横長の画像は中心をcanvasの中心へ
        private void FitImage(Canvas cv, Image img, CompositeTransform tr)
        {
            // Uses the decoded pixel size, so the image source has to be a BitmapImage. Portrait
            // images, narrower than tall, are scaled so their width fills gdPicture's width and
            // placed at the top-left. All others are scaled so their height fills gdPicture's
            // height and centred horizontally on the canvas.
            int width = (img.Source as BitmapImage).PixelWidth;
            int height = (img.Source as BitmapImage).PixelHeight;

            // The centre is reset to the origin so that scale and translation both work from the
            // top-left corner, which the formulas below assume.
            tr.CenterX = tr.CenterY = 0;
            double newscale;

            //横長と縦長で場合わけ
            if (width < height)
            {
                newscale = this.gdPicture.ActualWidth / width;
            }
            else
            {
                newscale = this.gdPicture.ActualHeight / height;
            }

            tr.ScaleX = tr.ScaleY = newscale;

            //横長と縦長で場合わけ
            if (width < height)
            {
                tr.TranslateX = 0;
                tr.TranslateY = 0;
            }
            else
            {
                // Example: a 1600 by 1200 photo with gdPicture 764 high gets scale 764 / 1200 ≈
                // 0.637 and a scaled width of about 1019. On a 382-wide canvas, TranslateX = 191 −
                // 509 ≈ −318.
                tr.TranslateX = 0 - width * newscale / 2 + cv.Width / 2;
                tr.TranslateY = 0;
            }
            if (IsFront)
            {
                SaveTransformFront(tr);
            }
            else
            {
                SaveTransformBack(tr);
            }
        }

        #endregion

        #region ロード／セーブ

        private void LoadPicture()
        {
            // Opens the photo chooser with the camera option; the chosen photo arrives later in
            // task_Completed. Each call attaches the handler to a new task object.
            try
            {
                // ファイルを選ぶ機能です
                PhotoChooserTask task = new PhotoChooserTask();
                task.ShowCamera = true;
                task.Completed += new EventHandler<PhotoResult>(task_Completed);
                task.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        // 写真を選んだ時の処理は、このメソッド
        private void task_Completed(object sender, PhotoResult e)
        {
            // TaskResult.Cancel とかで終わる場合(写真を選ばずに終われる方法が実装されている)
            if (e.TaskResult != TaskResult.OK)
            {
                // A cancelled or failed choice leaves every setting and image unchanged.
                return;
            }

            // true ならつぎの処理に進む
            try
            {
                Stream stream = e.ChosenPhoto;
                // A new ImageId is made only when the other side has no stored file. Otherwise the
                // existing id is kept, so front and back originals and their tile images share one
                // prefix, for example <id>-front.jpg and <id>-back.jpg.
                if ((IsFront && ImageFilenameBack == "") || (!IsFront && ImageFilenameFront == ""))
                {
                    ImageId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + System.Guid.NewGuid().ToString().Replace("-","");
                }
                //stream を イメージに展開して、
                BitmapImage bitmapImage = new BitmapImage();
                // The bitmap is decoded from the stream first; the same stream is then rewound and
                // copied to isolated storage, so one chosen photo yields both the on-screen image
                // and the stored original.
                bitmapImage.CreateOptions = BitmapCreateOptions.None;
                bitmapImage.SetSource(stream);
                string fileName;
                if (IsFront)
                {
                    imgPhoto.Source = bitmapImage;
                    fileName = @"/Images/" + ImageId + ImageExtFront;
                    // The stored name is set before the file is written. If writing fails, the
                    // catch shows the error and the setting still holds the new name.
                    ImageFilenameFront = fileName;
                }
                else
                {
                    imgPhotoBack.Source = bitmapImage;
                    fileName = @"/Images/" + ImageId + ImageExtBack;
                    ImageFilenameBack = fileName;
                }

                // 画像ファイルをローカルに保存
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.DirectoryExists(ImageFolder))
                    {
                        store.CreateDirectory(ImageFolder);
                    }
                    using (var fileStream = new IsolatedStorageFileStream(fileName, FileMode.Create, store))
                    {
                        stream.Position = 0;
                        stream.CopyTo(fileStream);
                        fileStream.Close();
                    }
                }

                btnClear.IsEnabled = true;
                icons.ClearOpacity = 1.0;

                //各モードで必要なアクションだけ実行
                if (CurrentMode == Modes.Tile)
                {
                    // Capture stays off in Tile mode. In Cut mode it follows the visible side,
                    // which has just received a file name.
                    btnCapture.IsEnabled = false;
                    icons.CaptureOpacity = 0.3;
                }
                else
                {
                    if ((IsFront && ImageFilenameFront != "") || (!IsFront && ImageFilenameBack != ""))
                    {
                        btnCapture.IsEnabled = true;
                        icons.CaptureOpacity = 1.0;
                    }
                    else
                    {
                        btnCapture.IsEnabled = false;
                        icons.CaptureOpacity = 0.3;
                    }
                }

                SetPinIcon();

                // The new image is fitted, which also saves its transform. Region app choices are
                // then discarded because they were made for the previous image.
                if (IsFront)
                {
                    FitImage(cvPhoto, imgPhoto, transform);
                }
                else
                {
                    FitImage(cvPhotoBack, imgPhotoBack, transformBack);
                }

                //画像が切り替わったのでタイル情報を削除する
                TileInfo = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 0 };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        #endregion

#region プロパティ
        // 表表示判定
        private bool IsFront
        {
            get
            {
                // The side is not stored anywhere. It is read from tbFront's foreground, so the
                // front is showing exactly when that brush's colour equals PhoneForegroundColor;
                // btnFlip_Tap and btnClear_Tap set these colours.
                return (tbFront.Foreground as SolidColorBrush).Color == (Color)Resources["PhoneForegroundColor"];
            }
        }

        // 左手モード判定
        private bool IsLeftHand
        {
            get
            {
                // Settings-backed flag that is false when nothing is stored. Like the other
                // properties below, every set writes through and calls Save at once.
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("IsLeftHand") == true && (bool)setting["IsLeftHand"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("IsLeftHand") == true)
                {
                    setting["IsLeftHand"] = value;
                }
                else
                {
                    setting.Add("IsLeftHand", value);
                }
                setting.Save();
            }
        }
        // アクティブたイル数
        private int ActiveTileCount
        {
            get
            {
                // Number of selected regions, 1 when nothing is stored. The setter takes any
                // value; btnSelect_Tap wraps the count into 1 to 8 before SetActiveTiles reads it.
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ActiveTileCount"))
                {
                    return (int)setting["ActiveTileCount"];
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ActiveTileCount"))
                {
                    setting["ActiveTileCount"] = value;
                }
                else
                {
                    setting.Add("ActiveTileCount", value);
                }
                setting.Save();
            }
        }

        // 切り抜きファイル名用識別子
        private string ImageId
        {
            get
            {
                // Prefix shared by the stored originals, tile images, album files and tile URIs.
                // It is empty until a picture has been loaded.
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageId"))
                {
                    return (string)setting["ImageId"];
                }
                else
                {
                    return "";
                }
            }
            set
            {
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageId"))
                {
                    setting["ImageId"] = value;
                }
                else
                {
                    setting.Add("ImageId", value);
                }
                setting.Save();
            }
        }
        
        // 現在のモード
        private Modes CurrentMode
        {
            get
            {
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("CurrentMode"))
                {
                    // Stored as the enum value; Cut is returned when no mode has been saved.
                    return (Modes)setting["CurrentMode"];
                }
                else
                {
                    return Modes.Cut;
                }
            }
            set
            {
                var setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("CurrentMode"))
                {
                    setting["CurrentMode"] = value;
                }
                else
                {
                    setting.Add("CurrentMode", value);
                }
                setting.Save();
            }
        }
        // 編集ロック
        private bool IsLocked
        {
            get
            {
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("IsLocked") == true && (bool)setting["IsLocked"] == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // before stays false when the key does not exist yet, so a first lock shows the
                // message but a first unlock does not.
                bool before = false;
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("IsLocked") == true)
                {
                    before = (bool)setting["IsLocked"];
                    setting["IsLocked"] = value;
                }
                else
                {
                    setting.Add("IsLocked", value);
                }
                setting.Save();

                //ロック状態や変更中にはイベント抑止
                imgPhoto.DoubleTap -= new EventHandler<GestureEventArgs>(imgPhoto_DoubleTap);
                // All gesture handlers are removed first and added back only when unlocked.
                // Removing before adding means repeated calls never attach a handler twice, and
                // while locked the photos ignore pan, pinch and double tap.
                imgPhoto.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(imgPhoto_ManipulationStarted);
                imgPhoto.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(imgPhoto_ManipulationDelta);
                imgPhotoBack.DoubleTap -= new EventHandler<GestureEventArgs>(imgPhoto_DoubleTap);
                imgPhotoBack.ManipulationStarted -= new EventHandler<ManipulationStartedEventArgs>(imgPhoto_ManipulationStarted);
                imgPhotoBack.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(imgPhoto_ManipulationDelta);

                string msg;
                CompositeTransform t = (CompositeTransform)imgAbout.RenderTransform;
                // The about image shows the state: rotation 0 when locked and 10 when unlocked.
                // The message text is always updated, but the animation that shows it plays only
                // on an actual change.
                if (value == true)
                {
                    msg = "locked...";
                    t.Rotation = 0;
                }
                else
                {
                    msg = "unlocked...";
                    t.Rotation = 10;

                    imgPhoto.DoubleTap += new EventHandler<GestureEventArgs>(imgPhoto_DoubleTap);
                    imgPhoto.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(imgPhoto_ManipulationStarted);
                    imgPhoto.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(imgPhoto_ManipulationDelta);
                    imgPhotoBack.DoubleTap += new EventHandler<GestureEventArgs>(imgPhoto_DoubleTap);
                    imgPhotoBack.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(imgPhoto_ManipulationStarted);
                    imgPhotoBack.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(imgPhoto_ManipulationDelta);
                }
                imgAbout.RenderTransform = t;

                //状態変更時はメッセージ通知
                tbMessage.Text = msg;
                if (before != value)
                {
                    sbMessage.Begin();
                }
            }
        }

        // 表面に表示する画像ファイル名
        private string ImageFilenameFront
        {
            get
            {
                // Isolated-storage path of the front original, or an empty string when none is
                // stored. Every emptiness check on this page compares against the empty string
                // rather than null.
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameFront") == true)
                {
                    return (string)setting["ImageFilenameFront"];
                }
                else
                {
                    return "";
                }
            }
            set
            {
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameFront") == true)
                {
                    setting["ImageFilenameFront"] = value;
                }
                else
                {
                    setting.Add("ImageFilenameFront", value);
                }
                setting.Save();
            }
        }

        // 裏面に表示する画像ファイル名
        private string ImageFilenameBack
        {
            get
            {
                // Same storage rules as ImageFilenameFront, for the back original.
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameBack") == true)
                {
                    return (string)setting["ImageFilenameBack"];
                }
                else
                {
                    return "";
                }
            }
            set
            {
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameBack") == true)
                {
                    setting["ImageFilenameBack"] = value;
                }
                else
                {
                    setting.Add("ImageFilenameBack", value);
                }
                setting.Save();
            }
        }

        // 表面に表示する画像ファイルの参照情報
        private BitmapImage PictureFront
        {
            get
            {
                // Builds a new bitmap from the stored file on every read, and returns null when
                // the name is not stored or the file is gone. Decoding happens inside the using
                // block because CreateOptions is None.
                BitmapImage picture = new BitmapImage();
                picture.CreateOptions = BitmapCreateOptions.None;
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameFront") == true)
                {
                    string fileName = (string)setting["ImageFilenameFront"];
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(fileName))
                        {
                            using (var imageStream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                picture.SetSource(imageStream);
                            }
                        }
                        else
                        {
                            picture = null;
                        }
                    }
                }
                else
                {
                    picture = null;
                }
                return picture;
            }
        }

        // 裏面に表示する画像ファイルの参照情報
        private BitmapImage PictureBack
        {
            get
            {
                // Same as PictureFront, for the back file.
                BitmapImage picture = new BitmapImage();
                picture.CreateOptions = BitmapCreateOptions.None;
                IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
                if (setting.Contains("ImageFilenameBack") == true)
                {
                    string fileName = (string)setting["ImageFilenameBack"];
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(fileName))
                        {
                            using (var imageStream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                            {
                                picture.SetSource(imageStream);
                            }
                        }
                        else
                        {
                            picture = null;
                        }
                    }
                }
                else
                {
                    picture = null;
                }
                return picture;
            }
        }

        // 表面のTransformの取得
        private CompositeTransform GetTransformFront(CompositeTransform tr)
        {
            // Copies a saved transform into tr and returns tr itself. With nothing saved, tr keeps
            // its values, so the caller gets its current transform back.
            SerializableTransform st = new SerializableTransform();
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains("SavedTransformFront") == true)
            {
                st = (SerializableTransform)setting["SavedTransformFront"];
                tr.CenterX = st.CenterX;
                tr.CenterY = st.CenterY;
                tr.ScaleX = st.ScaleX;
                tr.ScaleY = st.ScaleY;
                tr.TranslateX = st.TranslateX;
                tr.TranslateY = st.TranslateY;
            }
            return tr;
        }

        // 表面のTransformの保存
        private void SaveTransformFront(CompositeTransform tr)
        {
            // Snapshots the six values into a new SerializableTransform and saves settings
            // immediately. ManipulationDelta calls this, so each pinch or drag step writes to
            // storage.
            SerializableTransform st = new SerializableTransform();
            st.CenterX = tr.CenterX;
            st.CenterY = tr.CenterY;
            st.ScaleX = tr.ScaleX;
            st.ScaleY = tr.ScaleY;
            st.TranslateX = tr.TranslateX;
            st.TranslateY = tr.TranslateY;
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains("SavedTransformFront") == true)
            {
                setting["SavedTransformFront"] = st;
            }
            else
            {
                setting.Add("SavedTransformFront", st);
            }
            setting.Save();
        }

        // 裏面のTransformの取得
        private CompositeTransform GetTransformBack(CompositeTransform tr)
        {
            // Back-side counterpart of GetTransformFront: it mutates tr and returns it unchanged
            // when SavedTransformBack is absent.
            SerializableTransform st = new SerializableTransform();
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains("SavedTransformBack") == true)
            {
                st = (SerializableTransform)setting["SavedTransformBack"];
                tr.CenterX = st.CenterX;
                tr.CenterY = st.CenterY;
                tr.ScaleX = st.ScaleX;
                tr.ScaleY = st.ScaleY;
                tr.TranslateX = st.TranslateX;
                tr.TranslateY = st.TranslateY;
            }
            return tr;
        }

        // 裏面のTransformの保存
        private void SaveTransformBack(CompositeTransform tr)
        {
            // Back-side counterpart of SaveTransformFront, written to SavedTransformBack and saved
            // at once.
            SerializableTransform st = new SerializableTransform();
            st.CenterX = tr.CenterX;
            st.CenterY = tr.CenterY;
            st.ScaleX = tr.ScaleX;
            st.ScaleY = tr.ScaleY;
            st.TranslateX = tr.TranslateX;
            st.TranslateY = tr.TranslateY;
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains("SavedTransformBack") == true)
            {
                setting["SavedTransformBack"] = st;
            }
            else
            {
                setting.Add("SavedTransformBack", st);
            }
            setting.Save();
        }
        #endregion
        
    }
}
