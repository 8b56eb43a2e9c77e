# Python compatibility test, step "Python version": the interpreter is a Python 3 the generated
# package runs on.
import sys

print("sys.version_info=%d.%d.%d" % tuple(sys.version_info[:3]))
if sys.version_info >= (3, 8):
    print("ARIVISTEST_PYTHON_VERSION_OK")
