// Part of the stand-in for Umbraco 13's SQLite persistence (Umbraco.Cms.Persistence.Sqlite, not served on NuGet):
// reads the text SQLite keeps for Guid and DateTime columns back into those types.
using System.Globalization;
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public class SqliteValueMapper : DefaultMapper
{
    public override Func<object, object>? GetFromDbConverter(Type destType, Type sourceType)
    {
        var type = Nullable.GetUnderlyingType(destType) ?? destType;
        if (sourceType == typeof(string))
        {
            if (type == typeof(Guid))
            {
                return value => Guid.Parse((string)value);
            }

            if (type == typeof(DateTime))
            {
                return value => DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
        }

        return base.GetFromDbConverter(destType, sourceType);
    }
}
