/*
 * Sends questions, notices, errors and debug messages to a shared, ordered list of IMessageService
 * implementations. Initialize must run first on the UI thread. After that, every public call goes
 * through EnsureService, which throws if Initialize has not run, points message box services at
 * the caller's active host window and registers the default services on first use. Ask stops at
 * the first service that gives a real answer, while Info, Warn, Error and Debug reach every
 * service. The generic overloads address one service type only, using the registered instance or a
 * temporary one that is disposed after the call.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using CDACommon.Debug;

#endregion

namespace CDACommon.Service.Message
{
	// ReSharper disable once InconsistentNaming
	public static class MessageService
	{
		#region Public API

		/// <summary>
		/// Set by Initialize and used both to run window lookups on the UI thread and to build
		/// MessageBoxService; while it is null every public call throws.
		/// </summary>
		private static SynchronizationContext _uiContext;

		/// <summary>
		/// Accepts only managed thread 1; if that thread has no SynchronizationContext yet, null is
		/// stored and later calls still throw as uninitialized.
		/// </summary>
		public static void Initialize()
		{
			if (Thread.CurrentThread.ManagedThreadId != 1)
			{
				throw new InvalidOperationException("The MessageService may only be initialized from the UI thread.");
			}
			_uiContext = SynchronizationContext.Current;
		}

		// Responsible for merging the default and custom registered services
		private static void EnsureService(Assembly caller)
		{
			if (_uiContext == null)
			{
				throw new InvalidOperationException("A call must be made to MessageService.Initialize() before using the service.");
			}

			// Runs before the defaults are registered, so on the very first call no
			// MessageBoxService exists yet to receive a host.
			_setMessageBoxHost(caller);

			// If we allready have services registered, we need not go any further
			if (Services.Count != 0) return;

			// If this is a debug session use the debug log service
			if (DebugUtil.IsDebugSession)
			{
				// Defaults are added only while the list is empty, so registering any service
				// before the first message means none of them are added; registration order is the
				// order in which services are visited.
				RegisterService<DebugLogService>();
			}

			// Track the log service
			RegisterService<VcLoggerService>();

			// Register the default service
			RegisterService<MessageBoxService>();
		}

		/// <summary>
		/// Duplicates are detected per instance, so a second instance of an already registered type
		/// is still added, unlike the generic overload.
		/// </summary>
		public static void RegisterService(IMessageService instance)
		{
			if (Services.Contains(instance)) return;

			Services.Add(instance);
		}

		public static void RegisterService<T>() where T : IMessageService
		{
			var type = typeof(T);
			// Exact type match: a registered subclass of T does not count as T.
			if (Services.Any(x => x.GetType() == type))
			{
				// already registered
				return;
			}

			// Build instance of type
			var service = _buildService<T>();
			Services.Add(service);
		}

		/// <summary>
		/// Returns the registered instance of exactly T if there is one; otherwise the new instance
		/// belongs to the caller.
		/// </summary>
		private static T _buildService<T>() where T : IMessageService
		{
			var type = typeof(T);

			// If service already instantiated, don't recreate it
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				return (T) instance;
			}

			if (type == typeof(MessageBoxService))
			{
				if (_uiContext == null)
				{
					throw new InvalidOperationException("MessageService has not been initialized");
				}
				return (T) (IMessageService)new MessageBoxService(_uiContext);
			}

			// Find a valid constructor to create
			var constructors = type.GetConstructors();
			var ctor = constructors.FirstOrDefault(x => x.GetParameters().Length == 0 ||
			                                            x.GetParameters().All(s => s.IsOptional));
			if (ctor == null) throw new ArgumentException("The IMessageService type specified (" + type.Name + ") does not have a parameterless constructor");

			// Even though we already made sure we receive (T) as type param, static analysis can't verify
			var service = (T) ctor.Invoke(ctor.GetParameters().Select(p => Type.Missing).ToArray());
			return service;
		}

		public static void UnRegister<T>() where T : IMessageService
		{
			// Removal uses 'is T', so subclasses of T and every instance of T go too, which is
			// broader than the exact-type match used when registering.
			Services.RemoveAll(x => x is T);
		}

		public static void RegisterHostWindow(Window host, Assembly forAssembly = null)
		{
			// Windows are grouped by assembly, defaulting to the calling assembly, which is the
			// same key EnsureService looks up for message calls from that assembly.
			if (forAssembly == null) forAssembly = Assembly.GetCallingAssembly();

			List<Window> windows;
			if (!_hostWindowRegistry.TryGetValue(forAssembly, out windows))
			{
				windows = _hostWindowRegistry[forAssembly] = new List<Window>();
			}

			if (!windows.Contains(host)) _hostWindowRegistry[forAssembly].Add(host);
		}

		public static void UnregisterHostWindow(Window host, Assembly forAssembly = null)
		{
			if (forAssembly == null) forAssembly = Assembly.GetCallingAssembly();

			List<Window> windows;
			if (!_hostWindowRegistry.TryGetValue(forAssembly, out windows)) return;
			windows.Remove(host);
		}

		private static void _setMessageBoxHost(Assembly caller)
		{
			// Send runs synchronously on the UI thread, where Window.IsActive can be read. The
			// last registered active window wins, or null when none is active; an assembly with no
			// entry leaves hosts as they were.
			_uiContext.Send(v =>
			{
				List<Window> activeWindows;
				if (!_hostWindowRegistry.TryGetValue(caller, out activeWindows)) return;
				var activeWindow = activeWindows.LastOrDefault(x => x.IsActive);
				foreach (var service in Services)
				{
					var messageBoxService = service as MessageBoxService;
					messageBoxService?.SetHost(activeWindow);
				}
			}, 
				null);
		}

		public static InteractionResult Ask(string message, QuestionType qType, string title = null, bool isWarning = false)
		{
			EnsureService(Assembly.GetCallingAssembly());
			// A null title becomes the full name of the method that called Ask.
			if (title == null) title = GetCallerName();

			// At least 1 service needs to get an actual response from a user
			foreach (var service in Services)
			{
				// Services answer in registration order and the first answer other than NoResponse
				// ends the loop; VcLoggerService always answers NoResponse, so it never ends it.
				var result = service.Ask(message, qType, title, isWarning);
				if (result != InteractionResult.NoResponse) return result;
			}
			return InteractionResult.NoResponse;
		}

		public static void Info(string message, string title = null)
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// Don't need any special logic. All services parse the infor
			foreach (var service in Services)
			{
				service.Info(message, title);
			}
		}

		public static void Info<T>(string message, string title = null) where T : IMessageService
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			var type = typeof(T);
			// Only the service of exactly type T receives the message; if none is registered, a
			// temporary one is built, used once and disposed without being added to the list. The
			// other generic overloads follow the same rule.
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Info(message, title);
				return;
			}
				
			using (var service = _buildService<T>())
			{
				service.Info(message, title);
			}
		}

		public static void Warn(string message, string title = null)
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// Don't need any special logic. All services parse the warning
			foreach (var service in Services)
			{
				service.Warn(message, title);
			}
		}

		public static void Warn<T>(string message, string title = null) where T : IMessageService
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			var type = typeof(T);
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Warn(message, title);
				return;
			}

			using (var service = _buildService<T>())
			{
				service.Warn(message, title);
			}
		}

		public static void Error(string message, string title = null)
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// All services need to log the error
			foreach (var service in Services)
			{
				service.Error(message, title);
			}
		}

		public static void Error<T>(string message, string title = null) where T : IMessageService
		{
			EnsureService(Assembly.GetCallingAssembly());
			var type = typeof(T);
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Error(message, title);
				return;
			}

			using (var service = _buildService<T>())
			{
				service.Error(message, title);
			}
		}

		/// <summary>The message names the problem list's callers use (NORVOTRO): each passes on to Error, Info, Warn or Debug.</summary>
		public static void ErrorMessage(Exception ex, string title = null) => Error(ex, title);

		public static void ErrorMessage(string message, string title = null) => Error(message, title);

		public static void ErrorMessage(string message, Exception ex, string title = null) => Error(message, ex, title);

		public static void InfoMessage(string message, string title = null) => Info(message, title);

		public static void WarnMessage(string message, string title = null) => Warn(message, title);

		public static void DebugErrorMessage(string message, Exception ex = null, string title = null) => Debug(ex == null ? message : message + Environment.NewLine + ex, title);

		public static void Error(string message, Exception ex, string title = null)
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// All services need to log the error
			foreach (var service in Services)
			{
				service.Error(message, ex, title);
			}
		}

		public static void Error<T>(string message, Exception ex, string title = null) where T : IMessageService
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();
			var type = typeof(T);
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Error(message, ex, title);
				return;
			}

			using (var service = _buildService<T>())
			{
				service.Error(message, ex, title);
			}
		}

		public static void Error(Exception ex, string title = null)
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// Fixed text sent alongside the exception when the caller gives no message.
			const string message = "An error has occurred. ";

			// All services need to handle this errorr
			foreach (var service in Services)
			{
				service.Error(message, ex, title);
			}
		}

		public static void Error<T>(Exception ex, string title = null) where T : IMessageService
		{
			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			const string message = "An error has occurred. ";
			var type = typeof(T);
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Error(message, ex, title);
				return;
			}

			using (var service = _buildService<T>())
			{
				service.Error(message, ex, title);
			}
		}

		public static void Debug(string message, string title = null)
		{
			// Outside a debug session this returns before EnsureService, so no initialization
			// check or default registration happens.
			if (!DebugUtil.IsDebugSession) return;

			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();

			// All services need to log the debug message
			foreach (var service in Services)
			{
				service.Debug(message, title);
			}
		}

		public static void Debug<T>(string message, string title = null) where T : IMessageService
		{
			if (!DebugUtil.IsDebugSession) return;

			EnsureService(Assembly.GetCallingAssembly());
			if (title == null) title = GetCallerName();
			var type = typeof(T);
			var instance = Services.FirstOrDefault(x => x.GetType() == type);
			if (instance != null)
			{
				instance.Debug(message, title);
				return;
			}

			using (var service = _buildService<T>())
			{
				service.Debug(message, title);
			}
		}

		#endregion

		/// <summary>
		/// Shared by all callers; list order is dispatch order for Ask and every broadcast.
		/// </summary>
		private static List<IMessageService> Services = new List<IMessageService>();
		private static string GetCallerName()
		{
			// Frame 0 is this method, frame 1 the public MessageService method and frame 2 its
			// caller, so the result names the right method only when this is called directly from
			// those public methods.
			var frame = new StackFrame(2);
			var method = frame.GetMethod();
			return method.DeclaringType.FullName + "." + method.Name;
		}

		private static Dictionary<Assembly, List<Window>> _hostWindowRegistry = new Dictionary<Assembly, List<Window>>();
	}
}
