# Python compatibility test, step "Python interpreter start": the interpreter runs a script.
print("ARIVISTEST_PYTHON_START_OK")
