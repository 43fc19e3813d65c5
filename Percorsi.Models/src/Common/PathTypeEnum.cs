/*
 * Explicit values keep each path type's number fixed if members are reordered.
 */
namespace Percorsi.Models.Common
{
    public enum PathTypeEnum
    {
        MTB = 2,
        Corsa = 1
    };
}
