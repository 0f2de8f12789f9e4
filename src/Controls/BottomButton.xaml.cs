/*
 * Works like BigBottomButton, but its Show storyboard widens the control only to 80. Text and Icon
 * are dependency properties whose callbacks push each value into _text and _icon. The text-and-URI
 * constructor sets those parts directly and leaves the properties at their defaults. Each
 * constructor must call InitializeComponent first, because the later steps use _text and _icon.
 * Show raises opacity to 1 and width to 80, and Hide lowers both to 0, each over 250 ms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Branevan.Controls
{
    public partial class BottomButton : UserControl
    {
        /// <summary>
        /// Duration in milliseconds shared by the four animations below.
        /// </summary>
        const int ANIMATION_SPEED = 250;
        
        const int HOVER_SPEED = 100;

        #region Text
            /// <summary>
            /// The callback does not run for the "" default, so _text keeps whatever it starts with
            /// until Text changes.
            /// </summary>
            public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register(
                "Text",
                typeof(String),
                typeof(BottomButton),
                new PropertyMetadata(
                    "",
                    new PropertyChangedCallback(TextPropertyChanged)
                        )
                    );

            public String Text
            {
                get { return (String)GetValue(TextProperty); }
                set { SetValue(TextProperty, value); }
            }

            /// <summary>
            /// Copies every new Text value, whether from code, XAML or a binding, into the visible
            /// _text.Text.
            /// </summary>
            private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as BottomButton)._text.Text = e.NewValue as String;
            }
        #endregion

        #region Icon
            /// <summary>
            /// A null default means the icon stays empty until Icon is assigned or the second
            /// constructor loads an image.
            /// </summary>
            public static readonly DependencyProperty IconProperty =
                DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(BottomButton),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(IconPropertyChanged)
                        )
                    );

            public ImageSource Icon
            {
                get { return (ImageSource)GetValue(IconProperty); }
                set { SetValue(IconProperty, value); }
            }

            /// <summary>
            /// Mirrors each new Icon value into _icon.Source so the displayed image follows the
            /// property.
            /// </summary>
            private static void IconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as BottomButton)._icon.Source = e.NewValue as ImageSource;
            }
        #endregion

        #region Extras
            /// <summary>
            /// Builds a BitmapImage from the URI and shows it in _icon without touching the Icon
            /// property.
            /// </summary>
            private Uri IconImage
            {
                set
                {
                    _icon.Source = new BitmapImage(value);
                }
            }

            /// <summary>
            /// Returns what _text shows, which can differ from Text after the second constructor,
            /// because that constructor leaves Text at "".
            /// </summary>
            public String ButtonText
            {
                get
                {
                    return _text.Text;
                }
                private set
                {
                    _text.Text = value;
                }
            }
        #endregion

        #region Animations
            /// <summary>
            /// With no From value, each fade starts wherever opacity currently is; at 0.5 it climbs
            /// to 1 in 250 ms.
            /// </summary>
            private DoubleAnimation opacityShow = new DoubleAnimation(1, TimeSpan.FromMilliseconds(ANIMATION_SPEED));
            private DoubleAnimation opacityHide = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ANIMATION_SPEED));

            /// <summary>
            /// Show targets a width of 80 and Hide targets 0, so a hidden button occupies no width.
            /// </summary>
            private DoubleAnimation widthShow = new DoubleAnimation(80, TimeSpan.FromMilliseconds(ANIMATION_SPEED));
            private DoubleAnimation widthHide = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ANIMATION_SPEED));


            /// <summary>
            /// The two storyboards are public fields, each holding one opacity animation and one
            /// width animation that run in parallel.
            /// </summary>
            public Storyboard Show = new Storyboard();
            public Storyboard Hide = new Storyboard();
        #endregion
        
        public BottomButton()
        {
            InitializeComponent();
            InitializeAnimations();
        }

        public BottomButton(String text, Uri icon)
        {
            InitializeComponent();
            InitializeAnimations();

            ButtonText = text;
            IconImage = icon;
        }

        /// <summary>
        /// Points all four animations at this control, two at Opacity and two at Width, and places
        /// one of each in Show and in Hide; separate objects are required because a timeline cannot
        /// sit in two storyboards.
        /// </summary>
        private void InitializeAnimations()
        {
            Storyboard.SetTarget(opacityShow, this);
            Storyboard.SetTargetProperty(
                opacityShow, new PropertyPath(Control.OpacityProperty));
            Show.Children.Add(opacityShow);

            Storyboard.SetTarget(widthShow, this);
            Storyboard.SetTargetProperty(
                widthShow, new PropertyPath(Control.WidthProperty));
            Show.Children.Add(widthShow);


            Storyboard.SetTarget(opacityHide, this);
            Storyboard.SetTargetProperty(
                opacityHide, new PropertyPath(Control.OpacityProperty));
            Hide.Children.Add(opacityHide);

            Storyboard.SetTarget(widthHide, this);
            Storyboard.SetTargetProperty(
                widthHide, new PropertyPath(Control.WidthProperty));
            Hide.Children.Add(widthHide);
        }
    }
}
