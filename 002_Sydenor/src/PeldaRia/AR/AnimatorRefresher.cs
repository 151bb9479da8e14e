/*
 * Snapshots an animator's parameters by name and replays them onto another animator. Read records
 * each parameter's current value, typed by the parameter's kind, and Write sets every stored value
 * with the matching setter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.AR
{
    public static class AnimatorRefresher
    {
        /// <summary>
        /// A copy of an animator's parameter values, to be written back into a new animator so
        /// its pose carries over.
        /// </summary>
        public class AnimatorParamData
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public void Read(Animator animator)
            {
                values.Clear();
                // Clearing first means a reused snapshot holds only this animator's parameters.
                // Every kind other than Bool and Int, triggers included, is read with GetFloat.
                foreach (var p in animator.parameters)
                    values[p.name] = p.type switch
                    {
                        AnimatorControllerParameterType.Bool => animator.GetBool(p.name),
                        AnimatorControllerParameterType.Int => animator.GetInteger(p.name),
                        _ => animator.GetFloat(p.name)
                    };
            }

            public void Write(Animator animator)
            {
                // The boxed type of each value picks the setter, so a value is written back as the
                // same kind it was read as.
                foreach (var (name, value) in values)
                    switch (value)
                    {
                        case bool b: animator.SetBool(name, b); break;
                        case int i: animator.SetInteger(name, i); break;
                        case float f: animator.SetFloat(name, f); break;
                    }
            }
        }
    }
}
