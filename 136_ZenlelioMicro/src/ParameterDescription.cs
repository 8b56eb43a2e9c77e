namespace Zenlelio.Micro
{
    /// <summary>Describes the parameters of an object (a group of named values) for reports.</summary>
    public class ParameterDescription
    {
    }
}
