// Callers name the enums both as CommonEnums.X and through the namespace that declares them.
global using CommonEnums = Selritro.Core.Common.CommonEnums;
