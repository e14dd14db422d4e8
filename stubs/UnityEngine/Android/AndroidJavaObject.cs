// Stand-in for the Unity engine's Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable): a Java class name resolves to
// a C# stand-in of that Java class marked [JavaClass], and calls go by name to its public members (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Resolves each Java class name to a C# class marked JavaClass and runs calls by reflection,
	/// taking the first public member whose name, argument count and argument types fit (a null
	/// argument fits any reference type); unlike Unity, which calls real Java code through JNI, no
	/// Java runs here, and a missing class or method throws a plain Exception, not
	/// AndroidJavaException.
	/// </summary>
	public delegate void AndroidJavaRunnable();

	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class JavaClassAttribute : Attribute
	{
		public readonly string ClassName;

		public JavaClassAttribute(string className)
		{
			ClassName = className;
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		static readonly Dictionary<string, Type> s_classes = typeof(JavaClassAttribute).Assembly.GetTypes()
			.Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
			.ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().ClassName);

		readonly Type m_class;
		readonly object m_object;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_class = FindClass(className);
			m_object = Activator.CreateInstance(m_class, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Unwrap(args), null);
		}

		internal AndroidJavaObject(Type javaClass, object instance)
		{
			m_class = javaClass;
			m_object = instance;
		}

		internal static Type FindClass(string className)
		{
			Type type;
			if (!s_classes.TryGetValue(className, out type))
			{
				throw new Exception("java.lang.ClassNotFoundException: " + className + " (no stand-in of this Java class)");
			}
			return type;
		}

		static object[] Unwrap(object[] args)
		{
			return args.Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).m_object : a).ToArray();
		}

		static T Wrap<T>(object result)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return result == null ? default(T) : (T)(object)new AndroidJavaObject(result.GetType(), result);
			}
			return result == null ? default(T) : (T)result;
		}

		object Invoke(object target, string methodName, object[] args)
		{
			object[] unwrapped = Unwrap(args);
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			MethodInfo method = m_class.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && Accepts(m.GetParameters(), unwrapped));
			if (method == null)
			{
				throw new Exception("java.lang.NoSuchMethodError: " + methodName + " in " + m_class.GetCustomAttribute<JavaClassAttribute>()?.ClassName + " (" + m_class.Name + ")");
			}
			return method.Invoke(target, unwrapped);
		}

		static bool Accepts(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
			{
				return false;
			}
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null ? parameters[i].ParameterType.IsValueType : !parameters[i].ParameterType.IsInstanceOfType(args[i]))
				{
					return false;
				}
			}
			return true;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(m_object, methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Wrap<T>(Invoke(m_object, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Wrap<T>(Invoke(null, methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			MemberInfo member = m_class.GetMember(fieldName, BindingFlags.Public | BindingFlags.Static).First();
			return Wrap<T>(member is FieldInfo ? ((FieldInfo)member).GetValue(null) : ((PropertyInfo)member).GetValue(null));
		}

		// Releases the Java reference on the device; nothing is held here.
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null)
		{
		}
	}
}
