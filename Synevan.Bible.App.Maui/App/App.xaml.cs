/*
 * Creates the app window that hosts MainPage, giving it a custom title bar with its own title,
 * subtitle and colours; the constructor only loads the XAML-defined resources.
 */
namespace Synevan.Bible.App
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            return new Window(new MainPage())
            {
                Title = "Synevan Bible",
                TitleBar = new TitleBar
                {
                    Title = "Synevan Bible App",
                    Subtitle = "v1.0",
                    ForegroundColor = Colors.White,
                    BackgroundColor = Color.FromArgb("#F54E5E")
                },
            };
        }
    }
}
