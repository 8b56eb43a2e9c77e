# Python compatibility test, step "Connect with strict version check": the program speaks exactly
# the newest protocol version of this calnera package.
from calnera import private

if private._connected().server_protocol_max == private._PROTOCOL_VERSION:
    print("ARIVISTEST_CONNECT")
else:
    print("The program speaks protocol %d, this calnera package %d." % (private._connected().server_protocol_max, private._PROTOCOL_VERSION))
