/*
 * Names six kinds of schema change, from creating a table to creating a unique index.
 */
namespace DBStructure;

public enum AttributeUpdType
{
    CreateTable,
    AddAttribute,
    ConvertToRefTable,
    AlterAttribute,
    DropAttribute,
    CreateUniqueIndex
}
