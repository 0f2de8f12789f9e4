/*
 * Provides a user control that shows a text label and an icon, and two storyboards that make it
 * appear and disappear. Text and Icon are dependency properties whose change callbacks copy each
 * new value into _text and _icon, so bindings and styles reach the visible parts. The second
 * constructor writes those parts directly through ButtonText and IconImage and leaves the
 * dependency properties at their defaults. InitializeComponent must run before anything else in
 * each constructor, because the later steps use _text and _icon. Show fades opacity to 1 while
 * widening to 100, and Hide fades to 0 while narrowing to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Branevan.Controls
{
    public partial class BigBottomButton : UserControl
    {
        /// <summary>
        /// Length in milliseconds of every fade and width animation in Show and Hide.
        /// </summary>
        const int ANIMATION_SPEED = 250;
        
        const int HOVER_SPEED = 100;

        #region Text
            /// <summary>
            /// The empty-string default never reaches _text, because the change callback runs only
            /// when a value different from the current one is set.
            /// </summary>
            public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register(
                "Text",
                typeof(String),
                typeof(BigBottomButton),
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
            /// Runs on each change of Text, including changes from bindings, and mirrors the new
            /// value into the displayed _text.Text.
            /// </summary>
            private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as BigBottomButton)._text.Text = e.NewValue as String;
            }
        #endregion

        #region Icon
            /// <summary>
            /// The default is null, so no image shows until Icon is set or the text-and-URI
            /// constructor loads one.
            /// </summary>
            public static readonly DependencyProperty IconProperty =
                DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(BigBottomButton),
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

            private static void IconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as BigBottomButton)._icon.Source = e.NewValue as ImageSource;
            }
        #endregion
        #region Extras
            /// <summary>
            /// Write-only helper that loads a bitmap from the URI straight into _icon and leaves
            /// Icon unchanged; only the second constructor uses it.
            /// </summary>
            private Uri IconImage
            {
                set
                {
                    _icon.Source = new BitmapImage(value);
                }
            }

            /// <summary>
            /// Reads the displayed text, not the Text property, so after the second constructor it
            /// returns the constructor's text while Text still holds "".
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
            /// Each animation gives only a target value, so it starts from the current value; for
            /// example, a control at opacity 0.4 fades to 1 over 250 ms.
            /// </summary>
            private DoubleAnimation opacityShow = new DoubleAnimation(1, TimeSpan.FromMilliseconds(ANIMATION_SPEED));
            private DoubleAnimation opacityHide = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ANIMATION_SPEED));

            /// <summary>
            /// Show widens the control to 100 units, and Hide collapses it to 0 so it takes no
            /// horizontal space.
            /// </summary>
            private DoubleAnimation widthShow = new DoubleAnimation(100, TimeSpan.FromMilliseconds(ANIMATION_SPEED));
            private DoubleAnimation widthHide = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ANIMATION_SPEED));


            /// <summary>
            /// Each instance builds its own pair of storyboards, and each storyboard runs its
            /// opacity and width children together.
            /// </summary>
            public Storyboard Show = new Storyboard();
            public Storyboard Hide = new Storyboard();
        #endregion
        
        public BigBottomButton()
        {
            InitializeComponent();
            InitializeAnimations();
        }

        public BigBottomButton(String text, Uri icon)
        {
            InitializeComponent();
            InitializeAnimations();

            ButtonText = text;
            IconImage = icon;
        }

        /// <summary>
        /// Sets each animation's target to this control and its target property to Opacity or
        /// Width, then groups them into Show and Hide; a timeline can have only one parent
        /// storyboard, so show and hide each need their own animations.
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
