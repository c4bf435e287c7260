// Stand-in for DevExpress.Mvvm.POCO.ViewModelSource (DevExpress.Mvvm v22.2): builds at run time (Reflection.Emit) a subclass of a
// view model whose virtual auto-properties notify and call OnXChanging/OnXChanged, with XCommand properties made from public
// methods (CanX as CanExecute, Task-returning methods as async commands) and virtual service properties answered by services.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace DevExpress.Mvvm.POCO {
    public interface IPOCOViewModel {
        void RaisePropertyChanged(string propertyName);
    }

    public static class ViewModelSource {
        static readonly Dictionary<Type, Type> proxies = new Dictionary<Type, Type>();
        static ModuleBuilder module;
        static int counter;

        public static T Create<T>() where T : class => (T)Activator.CreateInstance(GetPOCOType(typeof(T)));

        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class {
            var body = constructorExpression.Body;
            var memberInit = body as MemberInitExpression;
            var newExpression = memberInit != null ? memberInit.NewExpression : body as NewExpression;
            if (newExpression == null || newExpression.Constructor == null)
                throw new ArgumentException("Constructor expression can only be of NewExpression type.", nameof(constructorExpression));
            var proxyType = GetPOCOType(newExpression.Type);
            var parameterTypes = newExpression.Constructor.GetParameters().Select(p => p.ParameterType).ToArray();
            var proxyConstructor = proxyType.GetConstructor(parameterTypes);
            Expression proxyBody = Expression.New(proxyConstructor, newExpression.Arguments);
            if (memberInit != null) proxyBody = Expression.MemberInit((NewExpression)proxyBody, memberInit.Bindings);
            return Expression.Lambda<Func<T>>(proxyBody).Compile()();
        }

        public static Type GetPOCOType(Type type) {
            lock (proxies) {
                if (!proxies.TryGetValue(type, out var proxy)) proxies[type] = proxy = BuildProxy(type);
                return proxy;
            }
        }

        static Type BuildProxy(Type type) {
            if (type.IsSealed || !(type.IsPublic || type.IsNestedPublic) || type.IsAbstract && type.IsInterface)
                throw new ArgumentException("Cannot create a POCO view model for " + type.FullName + ": the type must be public and not sealed.");
            if (module == null)
                module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DevExpress.Mvvm.POCO.DynamicTypes"), AssemblyBuilderAccess.Run)
                    .DefineDynamicModule("DevExpress.Mvvm.POCO.DynamicTypes");
            var ownNotification = !typeof(INotifyPropertyChanged).IsAssignableFrom(type);
            var interfaces = ownNotification ? new[] { typeof(IPOCOViewModel), typeof(INotifyPropertyChanged) } : new[] { typeof(IPOCOViewModel) };
            var builder = module.DefineType(type.Name + "_" + (++counter), TypeAttributes.Public | TypeAttributes.Class, type, interfaces);

            foreach (var constructor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
                BuildConstructor(builder, constructor);

            var done = new HashSet<string>();
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .OrderByDescending(p => Depth(p.DeclaringType))) {
                if (!done.Add(property.Name) || property.GetIndexParameters().Length > 0) continue;
                var getter = property.GetGetMethod(true);
                var setter = property.GetSetMethod(true);
                if (getter == null || !IsOverridable(getter)) continue;
                if (setter != null && IsOverridable(setter) && IsBindable(property, getter))
                    BuildSetter(builder, property, getter, setter);
                else if (setter == null && property.PropertyType.IsInterface && property.Name.EndsWith("Service", StringComparison.Ordinal))
                    BuildServiceGetter(builder, property, getter);
            }

            var members = new HashSet<string>(type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(m => m.Name));
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public)) {
                var commandName = method.Name + "Command";
                if (!IsCommandMethod(method) || members.Contains(commandName) || !done.Add(commandName)) continue;
                BuildCommandProperty(builder, commandName, method.Name);
            }

            if (ownNotification) BuildNotification(builder);
            else BuildRaiseThroughHelper(builder);
            return builder.CreateTypeInfo().AsType();
        }

        static int Depth(Type type) { var depth = 0; for (; type != null; type = type.BaseType) depth++; return depth; }

        static bool IsOverridable(MethodInfo method) =>
            method.IsVirtual && !method.IsFinal && (method.IsPublic || method.IsFamily || method.IsFamilyOrAssembly);

        static bool IsBindable(PropertyInfo property, MethodInfo getter) {
            var bindable = property.GetCustomAttribute<BindablePropertyAttribute>(true);
            if (bindable != null) return bindable.IsBindable;
            return getter.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        static bool IsCommandMethod(MethodInfo method) {
            if (method.IsSpecialName || method.IsGenericMethodDefinition || method.DeclaringType == typeof(object)) return false;
            if (method.DeclaringType.Assembly == typeof(ViewModelSource).Assembly) return false;
            if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task)) return false;
            var parameters = method.GetParameters();
            return parameters.Length <= 1 && parameters.All(p => !p.ParameterType.IsByRef && !p.IsOut);
        }

        static MethodAttributes OverrideAttributes(MethodInfo method) {
            var access = method.Attributes & MethodAttributes.MemberAccessMask;
            if (access == MethodAttributes.FamORAssem) access = MethodAttributes.Family;
            return access | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
        }

        static void BuildConstructor(TypeBuilder builder, ConstructorInfo constructor) {
            var parameters = constructor.GetParameters();
            var ctor = builder.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                CallingConventions.Standard, parameters.Select(p => p.ParameterType).ToArray());
            var il = ctor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            for (var i = 1; i <= parameters.Length; i++) il.Emit(OpCodes.Ldarg, (short)i);
            il.Emit(OpCodes.Call, constructor);
            il.Emit(OpCodes.Ret);
        }

        // set { var old = base.X; if (Equals(old, value)) return; OnXChanging; base.X = value; PropertyChanged; OnXChanged }
        static void BuildSetter(TypeBuilder builder, PropertyInfo property, MethodInfo getter, MethodInfo setter) {
            var type = property.PropertyType;
            var method = builder.DefineMethod(setter.Name, OverrideAttributes(setter), typeof(void), new[] { type });
            var il = method.GetILGenerator();
            var old = il.DeclareLocal(type);
            var change = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, getter);
            il.Emit(OpCodes.Stloc, old);
            il.Emit(OpCodes.Ldloc, old);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, HelperMethod(nameof(POCOHelper.AreEqual), type));
            il.Emit(OpCodes.Brfalse_S, change);
            il.Emit(OpCodes.Ret);
            il.MarkLabel(change);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, HelperMethod(nameof(POCOHelper.OnPropertyChanging), type));
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, setter);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Ldloc, old);
            il.Emit(OpCodes.Call, HelperMethod(nameof(POCOHelper.OnPropertyChanged), type));
            il.Emit(OpCodes.Ret);
            builder.DefineMethodOverride(method, setter);
        }

        static MethodInfo HelperMethod(string name, Type type) => typeof(POCOHelper).GetMethod(name).MakeGenericMethod(type);

        static void BuildServiceGetter(TypeBuilder builder, PropertyInfo property, MethodInfo getter) {
            var method = builder.DefineMethod(getter.Name, OverrideAttributes(getter), property.PropertyType, Type.EmptyTypes);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldtoken, property.PropertyType);
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod(nameof(POCOHelper.GetService)));
            il.Emit(OpCodes.Castclass, property.PropertyType);
            il.Emit(OpCodes.Ret);
            builder.DefineMethodOverride(method, getter);
        }

        static void BuildCommandProperty(TypeBuilder builder, string commandName, string methodName) {
            var getter = builder.DefineMethod("get_" + commandName,
                MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(ICommand), Type.EmptyTypes);
            var il = getter.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, methodName);
            il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod(nameof(POCOHelper.GetCommand)));
            il.Emit(OpCodes.Ret);
            var property = builder.DefineProperty(commandName, PropertyAttributes.None, typeof(ICommand), Type.EmptyTypes);
            property.SetGetMethod(getter);
        }

        static void BuildRaiseThroughHelper(TypeBuilder builder) {
            var raise = DefineRaise(builder);
            var il = raise.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(POCOHelper).GetMethod(nameof(POCOHelper.RaiseOnBase)));
            il.Emit(OpCodes.Ret);
        }

        static MethodBuilder DefineRaise(TypeBuilder builder) {
            var raise = builder.DefineMethod(typeof(IPOCOViewModel).FullName + ".RaisePropertyChanged",
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                typeof(void), new[] { typeof(string) });
            builder.DefineMethodOverride(raise, typeof(IPOCOViewModel).GetMethod(nameof(IPOCOViewModel.RaisePropertyChanged)));
            return raise;
        }

        // A view model that does not notify by itself gets its own PropertyChanged event.
        static void BuildNotification(TypeBuilder builder) {
            var handlerType = typeof(PropertyChangedEventHandler);
            var field = builder.DefineField("propertyChanged", handlerType, FieldAttributes.Private);
            var eventBuilder = builder.DefineEvent(nameof(INotifyPropertyChanged.PropertyChanged), EventAttributes.None, handlerType);
            foreach (var add in new[] { true, false }) {
                var name = (add ? "add_" : "remove_") + nameof(INotifyPropertyChanged.PropertyChanged);
                var accessor = builder.DefineMethod(name,
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                    typeof(void), new[] { handlerType });
                var il = accessor.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, field);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Call, typeof(Delegate).GetMethod(add ? nameof(Delegate.Combine) : nameof(Delegate.Remove), new[] { typeof(Delegate), typeof(Delegate) }));
                il.Emit(OpCodes.Castclass, handlerType);
                il.Emit(OpCodes.Stfld, field);
                il.Emit(OpCodes.Ret);
                if (add) eventBuilder.SetAddOnMethod(accessor); else eventBuilder.SetRemoveOnMethod(accessor);
                builder.DefineMethodOverride(accessor, typeof(INotifyPropertyChanged).GetMethod(name));
            }
            var raise = DefineRaise(builder);
            var ril = raise.GetILGenerator();
            var none = ril.DefineLabel();
            ril.Emit(OpCodes.Ldarg_0);
            ril.Emit(OpCodes.Ldfld, field);
            ril.Emit(OpCodes.Dup);
            ril.Emit(OpCodes.Brfalse_S, none);
            ril.Emit(OpCodes.Ldarg_0);
            ril.Emit(OpCodes.Ldarg_1);
            ril.Emit(OpCodes.Newobj, typeof(PropertyChangedEventArgs).GetConstructor(new[] { typeof(string) }));
            ril.Emit(OpCodes.Callvirt, handlerType.GetMethod("Invoke"));
            ril.Emit(OpCodes.Ret);
            ril.MarkLabel(none);
            ril.Emit(OpCodes.Pop);
            ril.Emit(OpCodes.Ret);
        }
    }
}
