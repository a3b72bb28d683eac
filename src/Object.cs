using System;
using System.Collections.Generic;
using System.Reflection;

namespace torneTec.EIF.Object
{
  /// <summary>
  /// The object registry. The start defines which class implements each object name and which
  /// children an object has; CreateObject gives the same object for the same name and creates its
  /// implementation once.
  /// </summary>
  public class Object
  {
    private static Dictionary<string, Object> objects = new Dictionary<string, Object>();

    private Type implementationType;
    private string[] childNames;
    private object implementation;

    public static void Define(string name, Type implementationType, params string[] childNames)
    {
      Object obj = new Object();
      obj.implementationType = implementationType;
      obj.childNames = childNames;
      objects[name] = obj;
    }

    /// <summary>
    /// The implementation is built through its constructor that takes the object as baseObject
    /// where the class has one, else through its parameterless constructor.
    /// </summary>
    public static T CreateObject<T>(string name) where T : Object
    {
      Object obj = objects[name];
      if (obj.implementation == null)
      {
        ConstructorInfo ctor = obj.implementationType.GetConstructor(new Type[] { typeof(object) });
        if (ctor != null)
          obj.implementation = ctor.Invoke(new object[] { obj });
        else
          obj.implementation = Activator.CreateInstance(obj.implementationType);
      }
      return (T)obj;
    }

    /// <summary>
    /// Null when the implementation does not implement T.
    /// </summary>
    public static T GetInterface<T>(object obj) where T : class
    {
      return ((Object)obj).implementation as T;
    }

    public static T GetInterface<T>(object obj, string childName) where T : class
    {
      return GetInterface<T>(CreateObject<Object>(childName));
    }

    public static IEnumerable<string> GetChildNames(object obj)
    {
      return ((Object)obj).childNames;
    }
  }
}
