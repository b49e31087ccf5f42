/*
 * Common base for view models, providing ObservableObject's property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxmeTo.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
