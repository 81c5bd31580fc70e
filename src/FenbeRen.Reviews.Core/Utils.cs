/*
 * Holds an area label constant and maps a type to its full name.
 */
using System;

namespace FenbeRen.Reviews.Core;

public static class Utils
{

    public const string DEFINITION_AREA = "审批流";

    public static string MapFunTypeToFunKind(this Type type) => type.FullName;
}
