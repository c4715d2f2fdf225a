#!/usr/bin/env python3
# Stand-in for the firmware update server's content (stubs/UpdateServer): builds the folder that
# serve.sh serves. Every folder under site/ holding a Manifest.xml becomes a .fwr package (a zip of
# that folder's files) at the same path; every other file is copied as it is.
# Usage: python3 build.py [output folder, default: out beside this script]
import os
import shutil
import sys
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
SITE = os.path.join(HERE, "site")


def build(out):
    if os.path.isdir(out):
        shutil.rmtree(out)
    for folder, subfolders, files in os.walk(SITE):
        target = os.path.join(out, os.path.relpath(folder, SITE))
        if "Manifest.xml" in files:
            subfolders[:] = []
            os.makedirs(os.path.dirname(target), exist_ok=True)
            with zipfile.ZipFile(target + ".fwr", "w", zipfile.ZIP_DEFLATED) as fwr:
                for name in sorted(files):
                    fwr.write(os.path.join(folder, name), name)
            continue
        os.makedirs(target, exist_ok=True)
        for name in files:
            shutil.copyfile(os.path.join(folder, name), os.path.join(target, name))


if __name__ == "__main__":
    build(os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, "out")))
