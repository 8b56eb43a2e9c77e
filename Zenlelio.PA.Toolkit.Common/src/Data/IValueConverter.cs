namespace Zenlelio.PA.Toolkit.Common.Data
{
    /// <summary>Converts values between two representations, both ways.</summary>
    public interface IValueConverter<TFirst, TSecond>
    {
        TFirst Convert(TSecond source);
        TSecond Convert(TFirst source);
    }
}
