namespace ZenlaTix.Util
{
    public enum AVRuleType
    {
        Required,//Campo Requerido
        MaxLength,//Campo con maximo de caracteres
        EMail,//Campoo con formato de email
        NumberDecimal,//Campo con formato numérico
        Url//Campo con formato de url
    }

    public delegate bool CustomValidationRuleDelegate(object propertyValue, object data);
}
