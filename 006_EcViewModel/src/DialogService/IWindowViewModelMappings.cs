using System;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Gives the window type that shows a dialog view model type.
    /// </summary>
    public interface IWindowViewModelMappings
    {
        Type GetWindowTypeFromViewModelType(Type viewModelType);
    }
}
