namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Tells apart the two confirmation prompts: close versus exit.
    /// </summary>
    public enum ConfirmMode
    {
        ConfirmClose,    // User clicked close box (X)
        ConfirmExit      // User clicked log out button
    }
}
