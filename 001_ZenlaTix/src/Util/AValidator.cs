/*
 * Validates the object given at construction against rules registered with AddValidationRule or
 * AddCustomValidationRule. Nothing is checked until Validate runs; it replaces ErrorList each
 * time, so HasErrors reflects only the latest run. Property values are read by reflection from the
 * rule's field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenlaTix.Util
{
    /// <summary>
    /// Checks the properties of the bound object, read by name. Rules run in the order they were
    /// added; a field gets only its first error.
    /// </summary>
    public class AValidator
    {
        /// <summary>
        /// One registered rule; Tipo stays null for custom rules, which use Regla with Data
        /// instead.
        /// </summary>
        private class AVRule
        {
            public string Campo;
            public AVRuleType? Tipo;
            public object Data;
            public string Mensaje;
            public CustomValidationRuleDelegate Regla;
        }

        private object entidad;
        private List<AVRule> rules = new List<AVRule>();

        /// <summary>
        /// Validate replaces this list rather than clearing it, so a reference taken earlier keeps
        /// the old errors.
        /// </summary>
        public List<AValidationError> ErrorList { get; private set; } = new List<AValidationError>();

        public bool HasErrors
        {
            get { return ErrorList.Count > 0; }
        }

        public AValidator(object entidad)
        {
            this.entidad = entidad;
        }

        public void AddValidationRule(string campo, AVRuleType tipo, object data, string mensaje)
        {
            rules.Add(new AVRule { Campo = campo, Tipo = tipo, Data = data, Mensaje = mensaje });
        }

        public void AddCustomValidationRule(string campo, object data, string mensaje, CustomValidationRuleDelegate regla)
        {
            rules.Add(new AVRule { Campo = campo, Data = data, Mensaje = mensaje, Regla = regla });
        }

        public void Validate()
        {
            ErrorList = new List<AValidationError>();
            foreach (var rule in rules)
            {
                // E.g. Required then EMail on an empty field reports only the Required message.
                if (ErrorList.Any(m => m.Campo == rule.Campo))
                    continue;

                // A name matching no public property yields null, which fails Required and passes
                // the format rules.
                var value = entidad.GetType().GetProperty(rule.Campo)?.GetValue(entidad);
                // Custom rules get the value and their Data; built-in ones go to Check. A false
                // result records the rule's message.
                if (!(rule.Regla != null ? rule.Regla(value, rule.Data) : Check(rule, value)))
                    ErrorList.Add(new AValidationError { Campo = rule.Campo, Texto = rule.Mensaje });
            }
        }

        public bool ValidateRequired(object value)
        {
            // Whitespace-only text counts as missing; non-strings are judged by their ToString
            // text.
            return value != null && !string.IsNullOrWhiteSpace(value.ToString());
        }

        public bool ValidateRegEx(object value, string pattern)
        {
            return value != null && Regex.IsMatch(value.ToString(), pattern);
        }

        private bool Check(AVRule rule, object value)
        {
            if (rule.Tipo == AVRuleType.Required)
                return ValidateRequired(value);
            // The format rules let an empty value pass; Required is the rule that demands one.
            if (!ValidateRequired(value))
                return true;

            var texto = value.ToString();
            switch (rule.Tipo)
            {
                case AVRuleType.MaxLength:
                    // Data is converted to int: with Data 10 a 10-character text passes and an
                    // 11-character one fails; non-numeric Data throws.
                    return texto.Length <= Convert.ToInt32(rule.Data);
                case AVRuleType.EMail:
                    return ValidateRegEx(texto, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
                case AVRuleType.NumberDecimal:
                    // Parsed with the current culture's number format.
                    return decimal.TryParse(texto, out _);
                case AVRuleType.Url:
                    // Only absolute http or https addresses pass.
                    return Uri.TryCreate(texto, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            }
            // Tipo values without a case pass.
            return true;
        }
    }
}
