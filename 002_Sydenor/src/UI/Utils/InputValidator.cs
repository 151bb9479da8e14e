/*
 * Keeps a list of conditions for each named input and checks submitted values against them,
 * storing one error message per input. Inputs must be registered with AddValidation before
 * Validate, ValidateAll or GetErrorMessage reach them. Each validation trims the value, clears the
 * input's previous message and appends the error text of each failing condition on its own line.
 * When Cumulate is false, it stops at the first failing condition.
 */
using System;
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Utils
{
    public class InputValidator
    {
        private class InputFieldValidationData
        {
            public string message;
            public readonly List<Condition> conditions;

            public InputFieldValidationData(List<Condition> conditions)
            {
                this.conditions = conditions;
            }
        }
        
        /// <summary>
        /// When true, every failing condition adds its text to the message; when false, only the
        /// first one does.
        /// </summary>
        protected bool Cumulate { get; set; } = true;
        /// <summary>
        /// Keyed by input name; each entry pairs the conditions with the message from the last
        /// validation.
        /// </summary>
        private readonly Dictionary<string, InputFieldValidationData> inputData = new();

        /// <summary>
        /// Dictionary.Add throws if the same input name is registered twice.
        /// </summary>
        public void AddValidation(string inputName, List<Condition> conditions)
        {
            inputData.Add(inputName, new InputFieldValidationData(conditions));
        }

        /// <summary>
        /// Names that were never registered are ignored, and a replaced entry starts with no
        /// message.
        /// </summary>
        protected void UpdateValidation(string inputName, List<Condition> conditions)
        {
            if(inputData.ContainsKey(inputName))
                inputData[inputName] = new InputFieldValidationData(conditions);
        }
        
        public string GetErrorMessage(string inputName)
        {
            return inputData[inputName].message;
        }

        public bool Validate(KeyValuePair<string, string> input)
        {
            return Validate(input.Key, input.Value);
        }

        public bool Validate(string inputName, string value)
        {
            if (inputData[inputName] == null)
            { 
                throw new Exception("form validator tries to validate unregistered input");
            }
            
            value = value.Trim();
            var valid = true;
            inputData[inputName].message = null;
            foreach (var condition in inputData[inputName].conditions)
            {
                if (!condition.Validate(value))
                {
                    // Concatenating onto a null message yields just the new text, so the first
                    // error needs no special case.
                    inputData[inputName].message += condition.GetErrorMessage() + Environment.NewLine;
                    valid = false;
                    if (!Cumulate)
                        break;
                }
            }

            if (inputData[inputName].message != null)
            {
                // Removes the trailing newline left after the last appended error.
                inputData[inputName].message = inputData[inputName].message.Trim();
            }
            return valid;
        }
        
        public bool ValidateAll(IDictionary<string, string> inputs)
        {
            var valid = true;
            foreach (var input in inputs)
            {
                // The non-short-circuit &= runs Validate on every input, so each one gets its
                // message even after an earlier failure.
                valid &= Validate(input);
            }
            return valid;
        }

        public void Clear()
        {
            foreach (var inputName in new List<string>(inputData.Keys))
            {
                inputData[inputName].message = null;
            }
        }
   }
}
