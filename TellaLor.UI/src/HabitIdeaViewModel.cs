/*
 * Holds one habit suggestion's text for binding.
 */
using System.ComponentModel;

namespace TellaLor.UI
{
    public class HabitIdeaViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string habitText;
        public string HabitText
        {
            get => this.habitText;
            set
            {
                // Every assignment raises PropertyChanged, even when the new text equals the old
                // one.
                this.habitText = value;
                OnPropertyChanged(nameof(this.HabitText));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
