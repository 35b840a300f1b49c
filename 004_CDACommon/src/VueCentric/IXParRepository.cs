/*
 * Reads and writes named parameters at an entity level, either returning the result or passing it
 * to a callback. Reads default to All, writes default to User, and GetList returns several values.
 */
using System;
using System.Collections.Generic;

namespace CDACommon.VueCentric
{
    public interface IXParRepository
    {
        string GetPar(string parName, XParEntity parLevel = XParEntity.All);
        string SetPar(string parName, string value, XParEntity parLevel = XParEntity.User);
        void GetPar(string parName, Action<string> callback, XParEntity parLevel = XParEntity.All);
        void SetPar(string parName, Action<string> callback, string value, XParEntity parLevel = XParEntity.User);
        IList<string> GetList(string parName, XParEntity parLevel = XParEntity.All);
    }
}
