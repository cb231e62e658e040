using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PelveTor.ViewModels;

/// <summary>
/// 字段的错误在离开该字段（TouchField）或提交后才显示
/// </summary>
public abstract partial class FieldValidationViewModel : ObservableObject
{
    private readonly string[] _validatedProperties;
    private readonly string[] _errorProperties;

    protected FieldValidationViewModel(string[] validatedProperties, string[] errorProperties)
    {
        _validatedProperties = validatedProperties;
        _errorProperties = errorProperties;
    }

    protected HashSet<string> TouchedFields { get; } = new();

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (_validatedProperties.Contains(e.PropertyName))
            RefreshErrors();
    }

    protected void RefreshErrors()
    {
        foreach (var name in _errorProperties)
            OnPropertyChanged(name);
    }

    [RelayCommand]
    private void TouchField(string field)
    {
        TouchedFields.Add(field);
        RefreshErrors();
    }
}
