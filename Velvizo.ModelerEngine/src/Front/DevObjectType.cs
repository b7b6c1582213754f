/*
 * Development object kinds with explicit codes from 0 (None) to 9 (ImageLib).
 */
using System;

namespace Velvizo.ModelerEngine.Front {

    public enum DevObjectType {

        None = 0,

        Package = 1,

        Environment = 2,

        Folder = 3,

        Domain = 4,

        Table = 5,

        Module = 6,

        Style = 7,

        Form = 8,

        ImageLib = 9
    }
}
