namespace PSExpress.Pages.ExsitingPage.UICode
{
    /// <summary>
    /// Called back on the page once a dialog it opened has finished.
    /// </summary>
    public delegate void UICaller();
}
