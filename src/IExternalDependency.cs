namespace SelmeNex.DeviceCheck
{
    /// <summary>
    /// Marks classes whose member names JSON and the page depend on: do not rename their members.
    /// </summary>
    public interface IExternalDependency
    {
    }
}
