#!/bin/bash
# Makes Resource.designer.cs from Debian aapt's R.java (apt-get install aapt android-framework-res);
# run in TellaLor.Droid. Lower-case file names (layouts, drawables, animations) get back the case the code uses.
set -euo pipefail
T=$(mktemp -d)
aapt package -f -m -J "$T" -M Properties/AndroidManifest.xml -S Resources -I /usr/share/android-framework-res/framework-res.apk
grep -rhoE 'Resource\.(Animation|Drawable|Layout)\.\w+' src | sort -u | awk -F. -v R="$T/com/landedor/tellalor/R.java" '
{ m[$2 tolower($3)] = $3 }
END {
    split("anim Animation color Color drawable Drawable id Id layout Layout menu Menu string String style Style", a, " ")
    for (i = 1; i < 16; i += 2) k[a[i]] = a[i + 1]
    print "// Resource ids as Debian'"'"'s aapt assigns them (from its R.java); file names mapped back to the names the code uses."
    print "namespace TellaLor.Droid\n{\n    public partial class Resource\n    {"
    while ((getline l < R) > 0) {
        split(l, w, /[ =;]+/)
        if (l ~ /final class/ && (w[6] in k)) { c = k[w[6]]; print (n++ ? "\n" : "") "        public partial class " c "\n        {" }
        else if (l ~ /final int/ && c) print "            public const int " ((c tolower(w[6])) in m ? m[c tolower(w[6])] : w[6]) " = " w[7] ";"
        else if (l ~ /^    }/ && c) { print "        }"; c = "" }
    }
    print "    }\n}"
}' > Resource.designer.cs
rm -r "$T"
