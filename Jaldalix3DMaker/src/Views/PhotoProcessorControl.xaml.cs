/*
 * Code-behind for the photo processing view, which lays two interactive tools over the
 * currentImage element: a crop rectangle and a watermark rectangle, each an adorner in the image's
 * adorner layer. Dependency properties turn each tool on and off and set its grid, mask, ratio,
 * opacity and watermark image. Their change callbacks push the new values into the live adorner
 * when one exists and otherwise only store them. When an adorner changes, its rectangle is
 * converted to bitmap pixels and published through CropRect or WatermarkRect.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jaldalix.OxCrop;
using Jaldalix.OxLogger;
using Jaldalix.OxWatermark;
using System.Collections.Specialized;
using System.Windows.Controls;


namespace Jaldalix._3DMaker.Views
{
    /// <summary>
    /// Interaction logic for PhotoProcessorControl.xaml
    /// </summary>
    public partial class PhotoProcessorControl
    {
        
        #region Cropping
        
        /// <summary>
        /// Created on each enable and detached on disable; while none exists, option changes are
        /// only kept in fields and are picked up when the next adorner is built.
        /// </summary>
        private CroppingAdorner _croppingAdorner;
        /// <summary>
        /// The element the crop adorner was last attached to; it is never reset to null, so every
        /// later enable first detaches the previous adorner.
        /// </summary>
        private FrameworkElement _croppingElement;
        /// <summary>
        /// Shared with the watermark tool and overwritten by whichever adorner was added last; both
        /// tools attach to currentImage, so both adorners go to that element's layer.
        /// </summary>
        private AdornerLayer _adornerLayer;
        private bool _croppingEnabled;
        /// <summary>
        /// Black with alpha 150 of 255, used as the crop mask; built once in InitializeCrop.
        /// </summary>
        private SolidColorBrush _grayBrush;
        /// <summary>
        /// Either the gray brush or null when the mask is off; passed as Fill to each crop adorner.
        /// </summary>
        private SolidColorBrush _maskBrush;
        /// <summary>
        /// Width divided by height while a fixed ratio is on, null for a free crop; for example 320
        /// and 240 give about 1.333.
        /// </summary>
        private double? _currentCropRatio;


        public bool IsCropMaskEnabled
        {
            get { return (bool)GetValue(IsCropMaskEnabledProperty); }
            set { SetValue(IsCropMaskEnabledProperty, value); }
        }


        public static readonly DependencyProperty IsCropMaskEnabledProperty =
            DependencyProperty.Register("IsCropMaskEnabled", typeof(bool), typeof(PhotoProcessorControl), new PropertyMetadata(false, IsMaskEnabledChanged));


        static void IsMaskEnabledChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl) source;
            photoProcessor.EnableCropMask((bool) args.NewValue);
        }


        public bool IsCropGridEnabled
        {
            get { return (bool)GetValue(IsCropGridEnabledProperty); }
            set
            {
                SetValue(IsCropGridEnabledProperty, value);
                // Bindings and styles call SetValue directly and skip this setter, so the change
                // callback below routes through it. Calling SetValue again with the same value
                // raises no second change, so there is no loop.
                if (_croppingAdorner != null)
                    _croppingAdorner.IsGridEnabled = value;
            }
        }


        public static readonly DependencyProperty IsCropGridEnabledProperty =
            DependencyProperty.Register("IsCropGridEnabled", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, IsCropGridEnabledPropertyChanged));


        static void IsCropGridEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            // Runs the CLR setter so the adorner also gets values that arrive through SetValue,
            // such as binding updates.
            photoProcessor.IsCropGridEnabled = (bool)args.NewValue;
        }


        public bool CropFixedRatio
        {
            get { return (bool)GetValue(CropFixedRatioProperty); }
            set { SetValue(CropFixedRatioProperty, value); }
        }


        public uint CropRelativeHeight
        {
            get { return (uint)GetValue(CropRelativeHeightProperty); }
            set { SetValue(CropRelativeHeightProperty, value); }
        }


        public uint CropRelativeWidth
        {
            get { return (uint)GetValue(CropRelativeWidthProperty); }
            set { SetValue(CropRelativeWidthProperty, value); }
        }


        /// <summary>
        /// The three ratio properties share one callback, so changing the flag, the width or the
        /// height recomputes the ratio.
        /// </summary>
        public static readonly DependencyProperty CropFixedRatioProperty =
            DependencyProperty.Register("CropFixedRatio", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, CropRatioChanged));

        public static readonly DependencyProperty CropRelativeHeightProperty =
            DependencyProperty.Register("CropRelativeHeight", typeof (uint), typeof (PhotoProcessorControl),
                                        new PropertyMetadata((uint) 0, CropRatioChanged));

        public static readonly DependencyProperty CropRelativeWidthProperty =
            DependencyProperty.Register("CropRelativeWidth", typeof (uint), typeof (PhotoProcessorControl),
                                        new PropertyMetadata((uint) 0, CropRatioChanged));


        static void CropRatioChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            photoProcessor.UpdateCropRatio();
        }


        public Rect CropRect
        {
            get { return (Rect)GetValue(CropRectProperty); }
            set { SetValue(CropRectProperty, value); }
        }


        /// <summary>
        /// Written only by RefreshCropRect, in bitmap pixel coordinates.
        /// </summary>
        public static readonly DependencyProperty CropRectProperty = DependencyProperty.Register("CropRect", typeof(Rect), typeof(PhotoProcessorControl));


        public bool CropOperationIsActive
        {
            get { return (bool)GetValue(CropOperationIsActiveProperty); }
            set { SetValue(CropOperationIsActiveProperty, value); }
        }


        public static readonly DependencyProperty CropOperationIsActiveProperty =
            DependencyProperty.Register("CropOperationIsActive", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, CropOperationIsActiveChanged));


        static void CropOperationIsActiveChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            var isActive = (bool) args.NewValue;

            if (isActive)
                photoProcessor.CropEnable();
            else
                photoProcessor.CropDisable();
        }


        /// <summary>
        /// Sets crop defaults: a semi-transparent mask, grid and mask on, a free ratio, and a 320
        /// by 240 relative size that takes effect only once a fixed ratio is chosen.
        /// </summary>
        public void InitializeCrop()
        {
            // Color is a struct, so changing A alters only this local copy and not Colors.Black
            // itself.
            var grayColor = Colors.Black;
            grayColor.A = 150;
            _grayBrush = new SolidColorBrush(grayColor);

            // Setting these raises the change callbacks. No adorner exists yet, so they only store
            // state; the mask callback copies _grayBrush into _maskBrush, which is why the brush
            // is built first.
            IsCropGridEnabled = true;
            CropFixedRatio = false;
            IsCropMaskEnabled = true;


            CropRelativeWidth = 320;
            CropRelativeHeight = 240;

            _currentCropRatio = null;
        }


        public void CropEnable()
        {
            // Set before the adorner is built, because RefreshCropRect publishes nothing while
            // this flag is false.
            _croppingEnabled = true;

            AddCroppingAdornerToElement(currentImage);
            RefreshCropRect();
            Log.Write("Cropping control enabled", this);
        }


        public void CropDisable()
        {
            _croppingEnabled = false;

            RemoveCroppingAdorner();
            Log.Write("Cropping control disabled", this);
        }


        public void UpdateCropRatio()
        {
            // The cast to double prevents integer division: 320 and 240 give 1.333 rather than 1.
            if (CropFixedRatio)
                _currentCropRatio = (double) CropRelativeWidth/CropRelativeHeight;
            else
                _currentCropRatio = null;

            if (_croppingAdorner != null)
                _croppingAdorner.Ratio = _currentCropRatio;
        }


        public void EnableCropMask(bool enabled)
        {
            // Kept in a field so an adorner created later gets the same fill.
            _maskBrush = enabled ? _grayBrush : null;

            if (_croppingAdorner != null)
                _croppingAdorner.Fill = _maskBrush;
        }


        private void RemoveCroppingAdorner()
        {
            // Expects an adorner to exist. The handlers are unhooked before removal so a detached
            // adorner no longer refreshes CropRect or moves focus.
            _croppingAdorner.CropChanged -= CropChangedHandler;
            _croppingAdorner.MouseUp -= SetFocus;
            _adornerLayer.Remove(_croppingAdorner);
        }


        private void AddCroppingAdornerToElement(FrameworkElement frameworkElement)
        {
            if (_croppingElement != null)
            {
                RemoveCroppingAdorner();
            }

            // The crop box starts over the central 60% of the element, inset 20% on each side; an
            // element 500 by 400 gives x 100, y 80, width 300, height 240.
            var cropRect = new Rect(
                frameworkElement.ActualWidth*0.2,
                frameworkElement.ActualHeight*0.2,
                frameworkElement.ActualWidth*0.6,
                frameworkElement.ActualHeight*0.6);
            _adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // The new adorner takes the current mask, grid and ratio, since changes made while no
            // adorner existed were only stored in fields.
            _croppingAdorner = new CroppingAdorner(frameworkElement, cropRect){Fill = _maskBrush, IsGridEnabled = IsCropGridEnabled, Ratio = _currentCropRatio};
            _adornerLayer.Add(_croppingAdorner);

            _croppingAdorner.CropChanged += CropChangedHandler;
            _croppingAdorner.MouseUp += SetFocus;
            _croppingElement = frameworkElement;
        }


        private void RefreshCropRect()
        {
            if (_croppingAdorner != null && _croppingEnabled)
            {
                // Adorner coordinates are in the image element's layout units, while CropRect is
                // given in pixels of the displayed bitmap.
                CropRect = ScaleRectToRealPixelSize(_croppingAdorner.CropRect);
            }
        }


        private void CropChangedHandler(object sender, RoutedEventArgs args)
        {
            RefreshCropRect();
        }


        private Rect ScaleRectToRealPixelSize(Rect actualRect)
        {
            // With no image loaded there is nothing to scale against, so an empty rectangle is
            // returned.
            if (currentImage.Source != null)
            {
                // The cast assumes the image source is a BitmapSource; any other ImageSource
                // throws here.
                var bitmapSource = (BitmapSource)currentImage.Source;
                // Gives bitmap pixels per layout unit: a 2000-pixel-wide bitmap shown 500 units
                // wide gives scaleX 4, so x 100 maps to 400.
                double scaleX = bitmapSource.PixelWidth / currentImage.ActualWidth;
                double scaleY = bitmapSource.PixelHeight / currentImage.ActualHeight;

                // Each value is rounded to a whole pixel, so 37.6 becomes 38.
                var newRect = new Rect((int)Math.Round(actualRect.X * scaleX), (int)Math.Round(actualRect.Y * scaleY),
                    (int)Math.Round(actualRect.Width * scaleX), (int)Math.Round(actualRect.Height * scaleY));
                return newRect;
            }
            else
                return new Rect(0,0,0,0);
        }

        
        #endregion

        #region Watermark


        /// <summary>
        /// True only between WatermarkEnable and WatermarkDisable; RefreshWatermarkRect publishes
        /// nothing at other times.
        /// </summary>
        private bool _watermarkEnabled;
        private WatermarkAdorner _watermarkAdorner;
        private FrameworkElement _watermarkElement;
        /// <summary>
        /// Width over height of the watermark image once a source is set, and 320/240 before that;
        /// used when a fixed ratio is wanted.
        /// </summary>
        private double? _originalWatermarkRatio;
        /// <summary>
        /// The ratio last given to an adorner; it is also used when the next adorner is built.
        /// </summary>
        private double? _currentWatermarkRatio;


        public bool WatermarkFixedRatio
        {
            get { return (bool)GetValue(WatermarkFixedRatioProperty); }
            set { SetValue(WatermarkFixedRatioProperty, value); }
        }


        /// <summary>
        /// Defaults to true, so the watermark keeps its image's proportions unless another mode is
        /// chosen.
        /// </summary>
        public static readonly DependencyProperty WatermarkFixedRatioProperty =
            DependencyProperty.Register("WatermarkFixedRatio", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(true, WatermarkRatioChanged));


        /// <summary>
        /// Takes precedence over WatermarkFixedRatio in RefreshWatermarkRatio.
        /// </summary>
        public static readonly DependencyProperty WatermarkCustomRatioProperty =
            DependencyProperty.Register("WatermarkCustomRatio", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, WatermarkRatioChanged));


        public static readonly DependencyProperty WatermarkRelativeHeightProperty =
            DependencyProperty.Register("WatermarkRelativeHeight", typeof (uint), typeof (PhotoProcessorControl),
                                        new PropertyMetadata((uint) 0, WatermarkRatioChanged));


        public static readonly DependencyProperty WatermarkRelativeWidthProperty =
            DependencyProperty.Register("WatermarkRelativeWidth", typeof (uint), typeof (PhotoProcessorControl),
                                        new PropertyMetadata((uint) 0, WatermarkRatioChanged));


        public static void WatermarkRatioChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            photoProcessor.RefreshWatermarkRatio();
        }


        public bool WatermarkCustomRatio
        {
            get { return (bool) GetValue(WatermarkCustomRatioProperty); }
            set { SetValue(WatermarkCustomRatioProperty, value); }
        }


        public uint WatermarkRelativeHeight
        {
            get { return (uint) GetValue(WatermarkRelativeHeightProperty); }
            set { SetValue(WatermarkRelativeHeightProperty, value); }
        }


        public uint WatermarkRelativeWidth
        {
            get { return (uint) GetValue(WatermarkRelativeWidthProperty); }
            set { SetValue(WatermarkRelativeWidthProperty, value); }
        }


        public static readonly DependencyProperty WatermarkSourceProperty =
            DependencyProperty.Register("WatermarkSource", typeof (BitmapSource), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(null, WatermarkSourceChanged));


        public BitmapSource WatermarkSource
        {
            get { return (BitmapSource) GetValue(WatermarkSourceProperty); }
            set { SetValue(WatermarkSourceProperty, value); }
        }
        
        
        public static void WatermarkSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            photoProcessor.RefreshWatermarkSource();
        }


        /// <summary>
        /// Opacity uses a 0 to 100 scale; RefreshOpacity divides it by 100 before handing it to the
        /// adorner.
        /// </summary>
        public static readonly DependencyProperty WatermarkOpacityProperty =
            DependencyProperty.Register("WatermarkOpacity", typeof (double), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(100.0, WatermarkOpacityChanged));


        public double WatermarkOpacity
        {
            get { return (double) GetValue(WatermarkOpacityProperty); }
            set { SetValue(WatermarkOpacityProperty, value); }
        }


        public static void WatermarkOpacityChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl) source;
            photoProcessor.RefreshOpacity();
        }




        public static readonly DependencyProperty WatermarkOperationIsActiveProperty =
            DependencyProperty.Register("WatermarkOperationIsActive", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, WatermarkOperationIsActiveChanged));


        private static void WatermarkOperationIsActiveChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            var isActive = (bool)args.NewValue;

            if (isActive)
                photoProcessor.WatermarkEnable();
            else
                photoProcessor.WatermarkDisable();
        }


        public bool WatermarkOperationIsActive
        {
            get { return (bool) GetValue(WatermarkOperationIsActiveProperty); }
            set { SetValue(WatermarkOperationIsActiveProperty, value); }
        }


        public static readonly DependencyProperty WatermarkRectProperty =
            DependencyProperty.Register("WatermarkRect", typeof (Rect), typeof (PhotoProcessorControl));
            


        public Rect WatermarkRect
        {
            get { return (Rect) GetValue(WatermarkRectProperty); }
            set { SetValue(WatermarkRectProperty, value); }
        }


        public bool IsWatermarkGridEnabled
        {
            get { return (bool) GetValue(IsWatermarkGridEnabledProperty); }
            set
            {
                SetValue(IsWatermarkGridEnabledProperty, value);
                // Same pattern as IsCropGridEnabled: the change callback routes binding updates
                // through this setter so the live adorner follows them.
                if (_watermarkAdorner != null)
                    _watermarkAdorner.IsGridEnabled = value;
            }
        }


        public static readonly DependencyProperty IsWatermarkGridEnabledProperty =
            DependencyProperty.Register("IsWatermarkGridEnabled", typeof (bool), typeof (PhotoProcessorControl),
                                        new PropertyMetadata(false, IsWatermarkGridEnabledPropertyChanged));


        private static void IsWatermarkGridEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var photoProcessor = (PhotoProcessorControl)source;
            photoProcessor.IsWatermarkGridEnabled = (bool)args.NewValue;
        }


        /// <summary>
        /// Sets watermark defaults: a 320 by 240 custom size, a starting original ratio to match
        /// it, grid off and fixed ratio on.
        /// </summary>
        public void InitializeWatermark()
        {
            WatermarkRelativeWidth = 320;
            WatermarkRelativeHeight = 240;
            // 320/240 is about 1.333; RefreshWatermarkSource replaces this with the image's own
            // proportions once a source is set.
            _originalWatermarkRatio = (double) WatermarkRelativeWidth/WatermarkRelativeHeight;

            IsWatermarkGridEnabled = false;
            // No adorner exists yet, so the ratio callback returns early and nothing is pushed.
            WatermarkFixedRatio = true;
        }


        public void RefreshWatermarkRatio()
        {
            // Without an adorner nothing is computed or stored, so WatermarkEnable calls this
            // again after building one.
            if (_watermarkAdorner == null)
                return;

            // A custom ratio wins, then the image's own ratio when fixed, and otherwise null
            // allows free resizing.
            if (WatermarkCustomRatio)
                _currentWatermarkRatio = (double) WatermarkRelativeWidth/WatermarkRelativeHeight;
            else if (WatermarkFixedRatio)
                _currentWatermarkRatio = _originalWatermarkRatio;
            else
                _currentWatermarkRatio = null;

            _watermarkAdorner.Ratio = _currentWatermarkRatio;
        }


        public void RefreshWatermarkSource()
        {
            if (_watermarkAdorner == null || WatermarkSource == null)
                return;
            _watermarkAdorner.WatermarkSource = WatermarkSource;
            // Width and Height are in device-independent units, so this is the image's shape as
            // displayed; a 400 by 100 image gives 4.
            _originalWatermarkRatio = WatermarkSource.Width/WatermarkSource.Height;
            RefreshWatermarkRatio();
        }


        public void RefreshOpacity()
        {
            if (_watermarkAdorner != null)
                _watermarkAdorner.Opacity = WatermarkOpacity/100.0;
        }


        /// <summary>
        /// The adorner is created first, then given the current source, ratio, pixel rectangle and
        /// opacity. Each of these refresh calls does nothing while no adorner exists.
        /// </summary>
        public void WatermarkEnable()
        {
            // Must be true before RefreshWatermarkRect runs, or the rectangle is not published.
            _watermarkEnabled = true;
            AddWatermarkAdornerToElement(currentImage);
            // RefreshWatermarkSource refreshes the ratio itself but returns early when no source
            // is set, so the ratio is refreshed again on the next line.
            RefreshWatermarkSource();
            RefreshWatermarkRatio();
            RefreshWatermarkRect();
            RefreshOpacity();
            Log.Write("Watermark control enabled", this);
        }


        public void WatermarkDisable()
        {
            _watermarkEnabled = false;

            RemoveWatermarkAdorner();
            Log.Write("Watermark control disabled", this);
        }


        private void RemoveWatermarkAdorner()
        {
            // Like RemoveCroppingAdorner, this expects an adorner and unhooks its handlers before
            // removing it from the shared layer.
            _watermarkAdorner.WatermarkChanged -= WatermarkChangedHandler;
            _watermarkAdorner.MouseUp -= SetFocus;
            _adornerLayer.Remove(_watermarkAdorner);
        }


        private void AddWatermarkAdornerToElement(FrameworkElement frameworkElement)
        {
            if (_watermarkElement != null)
            {
                RemoveWatermarkAdorner();
            }

            // Uses the same starting rectangle as the crop tool: the central 60% of the element.
            var newWatermarkRect = new Rect(
                frameworkElement.ActualWidth*0.2,
                frameworkElement.ActualHeight*0.2,
                frameworkElement.ActualWidth*0.6,
                frameworkElement.ActualHeight*0.6);
            _adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // Source and opacity are not set here; WatermarkEnable applies them right after this
            // method returns.
            _watermarkAdorner = new WatermarkAdorner(frameworkElement, newWatermarkRect){IsGridEnabled = IsWatermarkGridEnabled, Ratio = _currentWatermarkRatio};
            _adornerLayer.Add(_watermarkAdorner);

            _watermarkAdorner.WatermarkChanged += WatermarkChangedHandler;
            _watermarkAdorner.MouseUp += SetFocus;
            _watermarkElement = frameworkElement;
        }


        private void RefreshWatermarkRect()
        {
            if (_watermarkAdorner != null && _watermarkEnabled)
            {
                // Published in bitmap pixels, using the same scaling as the crop rectangle.
                WatermarkRect = ScaleRectToRealPixelSize(_watermarkAdorner.WatermarkRect);
            }
        }


        private void WatermarkChangedHandler(object sender, RoutedEventArgs args)
        {
            RefreshWatermarkRect();
        }


        #endregion

        #region Constructor and others



        public PhotoProcessorControl()
        {
            // Must run first, because it creates the named XAML elements that the next line and
            // both tools use.
            InitializeComponent();
            ((INotifyCollectionChanged)ThumbnailsGallery.Items).CollectionChanged += ThumbnailsGalleryCollectionChanged;
           
            // Both initializers run after InitializeComponent, so their property callbacks see a
            // loaded control; no adorner exists at this point.
            InitializeCrop();
            InitializeWatermark();
        }


        void SetFocus(object sender, MouseButtonEventArgs e)
        {
            // Moves keyboard focus back to the control after a mouse release on either adorner.
            Keyboard.Focus(this);
        }


        void ThumbnailsGalleryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions scroll the gallery, and the first added item is the one brought into
            // view.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ThumbnailsGallery.ScrollIntoView(e.NewItems[0]);
            }
        }


        #endregion
    }
}
