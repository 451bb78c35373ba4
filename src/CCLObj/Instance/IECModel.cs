namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A model holding instances, against which criteria on its instances are evaluated.
    /// </summary>
    public interface IECModel
    {
    }
}
