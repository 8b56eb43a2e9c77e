/*
 * Text item whose errors come from a replaceable validator. Changing Text or Validator
 * revalidates, and the result sets or clears the error on Text.
 */
namespace calnera.analysis.ui.wpf;

using System.Windows.Controls;


public class ItemModel : Vision.Wpf.Controls.DataErrorInfoModel
{
  protected IItemModelValidator m_validator;
  protected string m_text;

  public IItemModelValidator Validator
  {
    get => this.m_validator;
    set
    {
      if (value != this.m_validator)
      {
        this.m_validator = value;
        this.Validate();
        this.OnPropertyChanged("Validator");
      }
    }
  }

  public string Text
  {
    get => this.m_text;
    set
    {
      if (value != this.m_text)
      {
        this.m_text = value;
        this.Validate();
        this.OnPropertyChanged("Text");
      }
    }
  }

  public void Validate()
  {
    // Without a validator the text counts as valid, which clears any previous error.
    ValidationResult result = this.Validator?.IsValid(this) ?? ValidationResult.ValidResult;
    if (result.IsValid)
    {
      this.ClearErrors(nameof(this.Text));
    }
    else
    {
      this.SetError(nameof(this.Text), result.ErrorContent.ToString());
    }
  }
}
