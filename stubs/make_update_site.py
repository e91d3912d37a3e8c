#!/usr/bin/env python3
"""STAND-IN content for the oss/download host of the update tool: lays out a folder that
`python3 -m http.server` serves as <root>/<cloud>/<id>/<versionId>/index.txt plus the zips that
index.txt names (subjectId:versionId:version:file:MD5:code). Optionally writes the local add-in
state (DsProduct_Office.xml, DsStructureForOffice.xml) into an AppData\\DsCloudProduct1.0 folder.
--install SCHEME:VER lays out what DsOfficeInstallLib's Installer downloads: <root>/json/office/
<scheme>/json.txt and <root>/png/office/<scheme>/<STRUCTURE_ID_CHAR>.png (BaseJsonPath json,
BasePngPath png, ProductId office).

  make_update_site.py ROOT CLOUD ID VERSIONID [--addin VER] [--subject SCHEME:VER]...
                      [--bad-md5] [--appdata DIR --office-version VER --installed SCHEME:VER...]
                      [--install SCHEME:VER]...
"""
import argparse, hashlib, io, json, os, zipfile

p = argparse.ArgumentParser()
for a in ("root", "cloud", "id", "version_id"):
    p.add_argument(a)
p.add_argument("--addin")
p.add_argument("--subject", action="append", default=[])
p.add_argument("--bad-md5", action="store_true")
p.add_argument("--appdata")
p.add_argument("--office-version", default="1.0")
p.add_argument("--installed", action="append", default=[])
p.add_argument("--install", action="append", default=[])
a = p.parse_args()

site = os.path.join(a.root, a.cloud.strip("/"), a.id, a.version_id)
os.makedirs(site, exist_ok=True)
lines = []

def add(name, files, version, key):
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        for path, data in files.items():
            z.writestr(path, data)
    data = buf.getvalue()
    with open(os.path.join(site, name), "wb") as f:
        f.write(data)
    md5 = hashlib.md5(data + (b"x" if a.bad_md5 else b"")).hexdigest().upper()
    lines.append(":".join([a.id, key, version, name, md5, "code"]))

def structure(scheme, version, n):
    return {"LEVEL": 1, "SCHEME_ID_INT": 1, "CREATE_TIME": "2026-12-24", "STRUCTURE_ID_CHAR": "%s_%d" % (scheme, n),
            "STRUCTURE_ID": n, "IS_ROOT": 1 if n == 1 else 0, "TYPE_ID": 1, "SORT_ID": n, "PARENT_ID": 0,
            "B_USE": 1, "SCHEME_ID_CHAR": scheme, "STRUCTURE_NAME": "%s %s" % (scheme, version),
            "STRUCTURE_CODE": "c%d" % n, "SHOW_TYPE": 0, "TS": version}

if a.addin:
    add("addin.zip", {"DSCloudVersionOFFICEAddin2010V1%s/addin.dll" % bits: "addin %s %s" % (a.addin, bits)
                      for bits in ("X86", "X64")} | {"DSCloudVersionOFFICEAddin2007V1/addin.dll": "addin 2007 " + a.addin},
        a.addin, a.version_id)
for s in a.subject:
    scheme, version = s.split(":")
    add(scheme + ".zip", {"DsStructureForOffice.json": json.dumps([structure(scheme, version, n) for n in (1, 2)]),
                          "Office/%s1/%s_1.png" % (scheme, scheme): "image " + version}, version, scheme)
for s in a.install:
    scheme, version = s.split(":")
    for kind in ("json", "png"):
        os.makedirs(os.path.join(a.root, kind, "office", scheme), exist_ok=True)
    with open(os.path.join(a.root, "json", "office", scheme, "json.txt"), "w") as f:
        json.dump({"success": True, "structure_info": [structure(scheme, version, n) for n in (1, 2)]}, f)
    for n in (1, 2):
        with open(os.path.join(a.root, "png", "office", scheme, "%s_%d.png" % (scheme, n)), "w") as f:
            f.write("image %s %d" % (version, n))
with open(os.path.join(site, "index.txt"), "w") as f:
    f.write("\n".join(lines) + "\n")

if a.appdata:
    os.makedirs(a.appdata, exist_ok=True)
    with open(os.path.join(a.appdata, "DsProduct_Office.xml"), "w") as f:
        f.write('<DsProduct OfficeVersion="%s">%s</DsProduct>' % (a.office_version, "".join(
            '<product scheme_id="%s" VersionCode="%s" />' % tuple(s.split(":")) for s in a.installed)))
    with open(os.path.join(a.appdata, "DsStructureForOffice.xml"), "w") as f:
        f.write("<StructData>%s</StructData>" % "".join(
            '<root SCHEME_ID_CHAR="%s" STRUCTURE_NAME="%s old" />' % tuple(s.split(":")) for s in a.installed))
