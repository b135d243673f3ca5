/*
 * Wraps a variation's variables and converts the stored text to the requested type with
 * Parser.Parse. GetOrDefault falls back only when the name is missing; in both getters, a present
 * value that fails to parse is not caught.
 */
using System;
using System.Collections.Generic;
using Pelrotix.Impl.Parsing;

namespace Pelrotix.ABTest
{
    public class PelrotixTestVariation
    {
        private readonly IDictionary<string, string> m_Variables;

        public PelrotixTestVariation(IDictionary<string, string> variables)
        {
            m_Variables = variables;
        }

        public T GetOrDefault<T>(string variableName, T @default = default(T))
        {
            string value;
            if (!m_Variables.TryGetValue(variableName, out value))
            {
                return @default;
            }
            return Parser.Parse<T>(value);
        }

        public T GetOrCrash<T>(string variableName)
        {
            string value;
            if (!m_Variables.TryGetValue(variableName, out value))
            {
                throw new Exception("Variable '" + variableName + "' could not be found");
            }
            return Parser.Parse<T>(value);
        }
    }
}
