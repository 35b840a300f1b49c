/*
 * Converts each XParEntity level to the three-letter code that the parameter remote calls expect.
 * An enum member with no case here throws NotImplementedException, so a new member needs a
 * matching case before it can be passed to XParRepository.
 */
using System;

namespace CDACommon.VueCentric
{
    public static class XParEntityExtensions
    {
        public static string ToCode(this XParEntity me) {
            switch (me) {
                case XParEntity.User: return "USR";
                case XParEntity.Role: return "CLS";
                case XParEntity.Service: return "SRV";
                case XParEntity.Location: return "LOC";
                case XParEntity.Division: return "DIV";
                case XParEntity.System: return "SYS";
                case XParEntity.Package: return "PKG";
                case XParEntity.All: return "ALL";
                default:
                    throw new NotImplementedException($"Unrecognized {nameof(XParEntity)} member: {me}");
            }
        }
    }
}
