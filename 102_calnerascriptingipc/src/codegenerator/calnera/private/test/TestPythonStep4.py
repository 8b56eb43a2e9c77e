# Python compatibility test, step "Connect to calnera Pro": the calnera package connects to the
# program that started the script.
from calnera import private

private._connected()
print("ARIVISTEST_CONNECT")
