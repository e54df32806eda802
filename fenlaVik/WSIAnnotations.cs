namespace _fenlaVik
{
    /// <summary>
    /// The slide's annotations; the interop module only holds them for their native wrapper.
    /// </summary>
    public class WSIAnnotations
    {
    }
}
