/*
 * Loads a compiled script assembly into the application domain that creates this loader, then runs
 * the script's Script method with the command dispatcher as its only argument. Deriving from
 * MarshalByRefObject lets another domain hold a proxy to it, and Initialize must be called before
 * Invoke.
 */
namespace TelveLix.GeoViewer.Library
{
    using System;
    using System.Reflection;

    using TelveLix.GeoViewer.Types;
    using TelveLix.GeoViewer.Base;


    public class ScriptLoader :
        MarshalByRefObject
    {
        private object m_scriptInstance;

        private CommandDispatch _commandDispatch;

        public ScriptLoader() { }

        public void Initialize(
            string scriptDllPath,
            string scriptFunctionName,
            CommandDispatch commandDispatch)
        {
            _commandDispatch = commandDispatch;

            Assembly assem = Assembly.LoadFrom(scriptDllPath);

            this.m_scriptInstance = assem.CreateInstance(
                "GeoViewerScriptNamespace.GeoViewerScriptClass",
                false, BindingFlags.Default, null, null, null, null);
        }

        public void Invoke()
        {
            try
            {
                object[] userParams = new object[1];
                userParams[0] = _commandDispatch;

                // Script is declared with a params object[] parameter, so wrapping userParams as
                // the single argument makes the script receive the dispatcher as args[0].
                object[] invokeParams = new object[1];
                invokeParams[0] = userParams;

                MethodInfo mi = m_scriptInstance.GetType().GetMethod("Script");
                mi.Invoke(m_scriptInstance, invokeParams);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
