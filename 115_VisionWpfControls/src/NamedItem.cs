/*
 * A change-notifying item with a Name that raises PropertyChanged only on change. ToString returns
 * Name, so default text rendering shows the name.
 */
namespace Vision.Wpf.Controls
{
    public class NamedItem : DataErrorInfoModel
    {
        private string name;

        public string Name {
            get => name;
            set {
				if (name != value) {
					name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
        }

        public override string ToString() {
            return Name;
        }
    }
}
