using System.Collections.Generic;

namespace torneTec.EIF.Datamanager
{
  /// <summary>
  /// Named values handed from the start to MainGUI and the GUI library: the handle container
  /// ("Tool", "LoadProject") and the flags container ("DebugFlags").
  /// </summary>
  public class Container
  {
    private Dictionary<string, object> values = new Dictionary<string, object>();

    public void Set(string name, object value)
    {
      values[name] = value;
    }

    /// <summary>
    /// A name that was never set gives default(T).
    /// </summary>
    public T Get<T>(string name)
    {
      object value;
      if (values.TryGetValue(name, out value))
        return (T)value;
      return default(T);
    }
  }
}
