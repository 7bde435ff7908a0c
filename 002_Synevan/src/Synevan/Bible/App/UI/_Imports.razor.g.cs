namespace Synevan.Bible.App.UI
{
    #pragma warning disable 1591
    public class _Imports
    #pragma warning restore 1591
    {
        protected void Execute() { }
    }
}
