// Stand-in for the Unity engine: finds a script's message methods (Awake, Update, OnGUI ...) by
// name, as Unity does, and keeps them as compiled delegates per script type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    internal sealed class MessageTable
    {
        static readonly ConcurrentDictionary<Type, MessageTable> s_Tables = new ConcurrentDictionary<Type, MessageTable>();

        public Action<MonoBehaviour> Awake, Update, FixedUpdate, LateUpdate, OnGUI, OnEnable, OnDisable, OnDestroy, OnApplicationQuit;
        public Func<MonoBehaviour, IEnumerator> StartRoutine;
        public Action<MonoBehaviour> Start;
        public Action<MonoBehaviour, Collider> OnTriggerEnter, OnTriggerStay, OnTriggerExit;
        public Action<MonoBehaviour, Collision> OnCollisionEnter, OnCollisionStay, OnCollisionExit;
        public int ExecutionOrder;

        public static MessageTable For(Type type) => s_Tables.GetOrAdd(type, t => new MessageTable(t));

        MessageTable(Type type)
        {
            Awake = Plain(type, "Awake");
            Update = Plain(type, "Update");
            FixedUpdate = Plain(type, "FixedUpdate");
            LateUpdate = Plain(type, "LateUpdate");
            OnGUI = Plain(type, "OnGUI");
            OnEnable = Plain(type, "OnEnable");
            OnDisable = Plain(type, "OnDisable");
            OnDestroy = Plain(type, "OnDestroy");
            OnApplicationQuit = Plain(type, "OnApplicationQuit");
            MethodInfo start = Find(type, "Start", Type.EmptyTypes);
            if (start != null)
            {
                if (typeof(IEnumerator).IsAssignableFrom(start.ReturnType)) StartRoutine = Compile<Func<MonoBehaviour, IEnumerator>>(start, null);
                else Start = Compile<Action<MonoBehaviour>>(start, null);
            }
            OnTriggerEnter = WithArg<Collider>(type, "OnTriggerEnter");
            OnTriggerStay = WithArg<Collider>(type, "OnTriggerStay");
            OnTriggerExit = WithArg<Collider>(type, "OnTriggerExit");
            OnCollisionEnter = WithArg<Collision>(type, "OnCollisionEnter");
            OnCollisionStay = WithArg<Collision>(type, "OnCollisionStay");
            OnCollisionExit = WithArg<Collision>(type, "OnCollisionExit");
            ExecutionOrder = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
        }

        static MethodInfo Find(Type type, string name, Type[] args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        static Action<MonoBehaviour> Plain(Type type, string name)
        {
            MethodInfo m = Find(type, name, Type.EmptyTypes);
            return m == null ? null : Compile<Action<MonoBehaviour>>(m, null);
        }

        static Action<MonoBehaviour, TArg> WithArg<TArg>(Type type, string name)
        {
            MethodInfo m = Find(type, name, new[] { typeof(TArg) });
            if (m != null) return Compile<Action<MonoBehaviour, TArg>>(m, typeof(TArg));
            // Unity also calls the message when it is declared without its argument.
            m = Find(type, name, Type.EmptyTypes);
            if (m == null) return null;
            Action<MonoBehaviour> plain = Compile<Action<MonoBehaviour>>(m, null);
            return (mb, _) => plain(mb);
        }

        static TDelegate Compile<TDelegate>(MethodInfo m, Type arg)
        {
            ParameterExpression self = Expression.Parameter(typeof(MonoBehaviour), "self");
            Expression target = Expression.Convert(self, m.DeclaringType);
            if (arg == null)
                return Expression.Lambda<TDelegate>(Expression.Call(target, m), self).Compile();
            ParameterExpression a = Expression.Parameter(arg, "arg");
            return Expression.Lambda<TDelegate>(Expression.Call(target, m, a), self, a).Compile();
        }
    }
}
