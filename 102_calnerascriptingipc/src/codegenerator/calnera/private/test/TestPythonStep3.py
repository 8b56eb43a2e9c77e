# Python compatibility test, step "Required packages": pywin32 and numpy, the calnera package and
# the modules generated from the program's plug-ins, and the calnera package of this program version.
import importlib


def found(module_name):
    try:
        importlib.import_module(module_name)
        return True
    except Exception:
        return False


if found("win32api"):
    print("ARIVISTEST_PACKAGE_PYWIN32")
if found("numpy"):
    print("ARIVISTEST_PACKAGE_NUMPY")
if found("calnera.private"):
    print("ARIVISTEST_PACKAGE_CALNERA_1")
    if getattr(importlib.import_module("calnera.private"), "VERSION", None) == "%%%IPCINFO_VERSION%%%":
        print("ARIVISTEST_PACKAGE_CALNERA_VERSION")
if found("calnera_core"):
    print("ARIVISTEST_PACKAGE_CALNERA_2")
