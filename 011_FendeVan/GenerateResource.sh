#!/usr/bin/env bash
# Build step: compiles Resources/ with Debian's aapt and writes the app's Resource class from the
# R.txt that aapt lists. aapt takes only lower-case file names, so the files are copied with
# lower-case names and the fields keep the names the files have here.
# Usage: GenerateResource.sh OUTDIR   (writes OUTDIR/Resource.Designer.cs)
set -euo pipefail
cd "$(dirname "$0")"
out=$1
rm -rf "$out/res" && mkdir -p "$out/res" "$out/aapt"
(cd Resources && find . -type f) | while read -r f; do
    mkdir -p "$out/res/$(dirname "$f")"
    cp "Resources/$f" "$out/res/$(dirname "$f")/$(basename "$f" | tr A-Z a-z)"
done
aapt package -m --output-text-symbols "$out/aapt" -J "$out/aapt" -S "$out/res" -M Properties/AndroidManifest.xml \
    -I /usr/share/android-framework-res/framework-res.apk
(cd Resources && find . -type f) | awk -F/ '{ n = $3; sub(/\..*$/, "", n); print $2, tolower(n), n }' > "$out/names.txt"
awk '
    NR == FNR { original[$1 " " $2] = $3; next }
    {
        kind = $2; name = $3
        if ((kind " " tolower(name)) in original) name = original[kind " " tolower(name)]
        cls = kind == "attr" ? "Attribute" : toupper(substr(kind, 1, 1)) substr(kind, 2)
        if ($1 == "int[]") { value = $0; sub(/^[^{]*/, "", value); line = "public static int[] " name " = new int[] " value ";" }
        else line = "public const int " name " = " $4 ";"
        fields[cls] = fields[cls] "            " line "\n"
    }
    END {
        print "// Generated at build time by GenerateResource.sh from the R.txt of aapt; not committed."
        print "namespace EMPocket2._0.Droid\n{\n    public partial class Resource\n    {"
        for (cls in fields) printf "        public partial class %s\n        {\n%s        }\n", cls, fields[cls]
        print "    }\n}\n\nnamespace FendeVan\n{\n    public partial class Resource : EMPocket2._0.Droid.Resource\n    {\n    }\n}"
    }' "$out/names.txt" "$out/aapt/R.txt" > "$out/Resource.Designer.cs"
