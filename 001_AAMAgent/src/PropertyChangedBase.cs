using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

/// <summary>
/// Base of the models bound to views: each property keeps its value by name, and PropertyChanged
/// is raised when a new value differs. In the global namespace so that AAMAgent, AAMUpdate and
/// AMWorkStation, which each compile this file, all see it.
/// </summary>
public class PropertyChangedBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private readonly Dictionary<string, object> m_dicValue = new Dictionary<string, object>();

    protected T GetValue<T>(Expression<System.Func<T>> property)
    {
        object value;
        return m_dicValue.TryGetValue(GetName(property), out value) ? (T)value : default(T);
    }

    protected void SetValue<T>(Expression<System.Func<T>> property, T value)
    {
        string sName = GetName(property);
        object old;
        if (m_dicValue.TryGetValue(sName, out old) && Equals(old, value))
            return;

        m_dicValue[sName] = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sName));
    }

    private static string GetName<T>(Expression<System.Func<T>> property)
    {
        return ((MemberExpression)property.Body).Member.Name;
    }
}
