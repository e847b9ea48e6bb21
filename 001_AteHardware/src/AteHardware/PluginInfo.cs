namespace Agilent.Infiniium.AppFW.Basics {
  using System;
  using System.Reflection;

  public struct PluginMethodInfo {
    public PluginMethodInfo(string publishedName, Delegate method) {
      this.PublishedName = publishedName;
      this.Method = method;
    }
    public readonly Delegate Method;
    public readonly string PublishedName;
  }

  public struct PluginPropertyInfo {
    public PluginPropertyInfo(string publishedName, object owner, string actualName) {
      this.PublishedName = publishedName;
      this.Owner = owner;

      // Someone could be registering CLASS properties instead of instance specific
      // properties. To handle this, we check if it's a Type because long standing
      // convention in C# is to use typeof(x) to access static class fields.
      if (owner.GetType() == (new Object()).GetType().GetType()) {
        Type x = (Type)owner;
        this.Property = x.GetProperty(actualName);
      } else {
        this.Property = owner.GetType().GetProperty(actualName);
      }
    }

    public readonly object Owner;
    public readonly PropertyInfo Property;
    public readonly string PublishedName;
  }
}
