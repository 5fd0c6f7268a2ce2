#!/usr/bin/env python3
# rtxt2cs.py R.txt Out.cs [res dir ...]: aapt's R.txt as .NET Android's resource constants, names cased as the files.
import os, sys

rtxt, out, dirs = sys.argv[1], sys.argv[2], sys.argv[3:]
names = {"anim": "Animation", "attr": "Attribute", "bool": "Boolean", "dimen": "Dimension", "id": "Id"}
keywords = {"abstract", "base", "bool", "byte", "case", "char", "checked", "class", "const", "default", "do", "double",
            "else", "enum", "event", "fixed", "float", "for", "goto", "if", "in", "int", "is", "lock", "long", "new",
            "null", "object", "operator", "out", "params", "private", "public", "ref", "return", "short", "static",
            "string", "switch", "this", "true", "false", "try", "typeof", "using", "void", "while"}

case = {}
for d in dirs:
    for sub in sorted(os.listdir(d)) if os.path.isdir(d) else []:
        for f in os.listdir(os.path.join(d, sub)):
            name = f.split(".")[0]
            case[(sub.split("-")[0], name.lower())] = name

classes = {}
if os.path.exists(rtxt):
    for line in open(rtxt, encoding="utf-8"):
        if not line.strip():
            continue
        kind, typ, name, value = line.split(None, 3)
        name = case.get((typ, name), name)
        name = "@" + name if name in keywords else name
        if kind == "int[]":
            field = "public static int[] %s = new int[] %s;" % (name, value.strip())
        else:
            field = "public const int %s = %s;" % (name, value.strip())
        classes.setdefault(names.get(typ, typ[:1].upper() + typ[1:]), []).append(field)

lines = ["namespace _Microsoft.Android.Resource.Designer", "{", "\tpublic partial class ResourceConstant", "\t{"]
for cls in sorted(classes):
    lines += ["\t\tpublic partial class %s" % cls, "\t\t{"]
    lines += ["\t\t\t" + f for f in classes[cls]]
    lines += ["\t\t}"]
lines += ["\t}", "\tpublic partial class Resource : ResourceConstant", "\t{", "\t}", "}"]
with open(out, "w", encoding="utf-8") as f:
    f.write("\n".join(lines) + "\n")
