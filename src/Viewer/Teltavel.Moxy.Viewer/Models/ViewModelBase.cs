/*
 * Lets view models raise a change notification by property name.
 */
using ReactiveUI;

namespace Teltavel.Moxy.Viewer
{
	public class ViewModelBase : ReactiveObject
	{
		protected void OnPropertyChanged(string propertyName)
			=> this.RaisePropertyChanged(propertyName);
	}
}
