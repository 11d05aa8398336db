/*
 * Node kinds are single bits, so ALL, which is 15, is their union.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    public enum ESPObjectType
    {
        Unknown = -1,

        SPWeb = 1,
        SPList = 2,
        SPFolder = 4,
        SPFile = 8,

        ALL = 15
    }
}
