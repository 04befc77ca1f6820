namespace PrismaticXNA
{
    /// <summary>
    /// Visible is the first member, so it is the default zero value.
    /// </summary>
    public enum VisibilityType {
        Visible,
        Hidden
    }
}
