namespace SharedDesktop
{
    /// <summary>
    /// Translation keys the desktop programs share: the English text, which GetText looks up.
    /// </summary>
    public static class GetTextDesktop
    {
        public const string HasFullProtection = "Full protection";
    }

    /// <summary>
    /// Names of the vector icons the desktop programs' views show.
    /// </summary>
    public static class ViewIconsSvg
    {
        public const string Shield = "Shield";
        public const string ShieldEnabled = "ShieldEnabled";
    }
}
