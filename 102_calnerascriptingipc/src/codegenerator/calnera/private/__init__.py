# Client side of the program's scripting IPC (protocol 1.01, JSON encoding): connects to the
# server the program started for this script and calls .NET members by type and member name.
# The generated calnera modules import this module and call CallRemote for every member.
import atexit
import importlib
import json
import os
import socket
import struct
import tempfile
import threading
import time

__all__ = ["CallRemote", "report_instance_created", "report_instance_gone", "RemoteCallError", "create_instance_for"]

_MSG_REQUEST = 10
_MSG_RESPONSE = 11
_MSG_PROTOCOL_ERROR = 12
_MSG_NOTIFICATION = 20

_CMD_HELLO = 1
_CMD_CONNECT = 2
_CMD_DISCONNECT = 3
_CMD_STATIC_CALL = 20
_CMD_OBJECT_CALL = 21
_CMD_DROP_IDS = 50

_PROTOCOL_VERSION = 101
VERSION = "%%%IPCINFO_VERSION%%%"
_ENCODING_JSON = 2

_CALL_RESULTS = ["Success", "UnspecifiedError", "PayloadDecodingError", "InternalError", "TypeNotFound",
                 "MemberNotFound", "InstanceNotFound", "InvalidCallParameter", "ExceptionInCall"]


class RemoteCallError(RuntimeError):
    pass


class _Connection:
    def __init__(self):
        transport = os.environ.get("%%%IPCINFO_ENVNAME_TRANSPORTTYPE%%%", "namedpipe")
        address = os.environ["%%%IPCINFO_ENVNAME_CONNECTIONSTRING%%%"]
        if transport == "tcp":
            self._sock = socket.create_connection(("127.0.0.1", int(address)))
            self._read, self._write = self._sock_read, self._sock.sendall
        elif os.name == "nt":
            self._pipe = open(r"\\.\pipe\\" + address, "r+b", buffering=0)
            self._read, self._write = self._pipe.read, self._pipe.write
        else:
            # .NET serves a named pipe on other systems as a Unix socket in the temp folder.
            self._sock = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
            path = os.path.join(tempfile.gettempdir(), "CoreFxPipe_" + address)
            # The program opens its end on a thread of its own while Python starts.
            for attempt in range(100):
                try:
                    self._sock.connect(path)
                    break
                except (FileNotFoundError, ConnectionRefusedError):
                    if attempt == 99:
                        raise
                    time.sleep(0.05)
            self._read, self._write = self._sock_read, self._sock.sendall
        self._lock = threading.Lock()
        self._cookie = 0
        hello = self._request(_CMD_HELLO, b"VISION4D_IPC_CLIENT")
        low, high = struct.unpack_from("<HH", hello)
        self.server_protocol_max = high
        if not low <= _PROTOCOL_VERSION <= high:
            raise RemoteCallError("server speaks protocol %d..%d" % (low, high))
        accepted = self._request(_CMD_CONNECT, struct.pack("<HH", _PROTOCOL_VERSION, _ENCODING_JSON) + b"python")
        code, = struct.unpack_from("<I", accepted)
        if code != 0:
            raise RemoteCallError("connection refused (%d)" % code)

    def _sock_read(self, count):
        return self._sock.recv(count)

    def _read_exactly(self, count):
        data = b""
        while len(data) < count:
            chunk = self._read(count - len(data))
            if not chunk:
                raise RemoteCallError("connection closed")
            data += chunk
        return data

    def _send(self, message_type, command, cookie, payload):
        message = struct.pack("<BBH", message_type, command, cookie) + payload
        self._write(struct.pack("<I", len(message)) + message)

    def _request(self, command, payload):
        with self._lock:
            self._cookie = (self._cookie + 1) & 0xFFFF
            self._send(_MSG_REQUEST, command, self._cookie, payload)
            size, = struct.unpack("<I", self._read_exactly(4))
            message = self._read_exactly(size)
        message_type, answered, cookie = struct.unpack_from("<BBH", message)
        if message_type == _MSG_PROTOCOL_ERROR:
            raise RemoteCallError("protocol error %d" % struct.unpack_from("<I", message, 4))
        if message_type != _MSG_RESPONSE or answered != command or cookie != self._cookie:
            raise RemoteCallError("unexpected answer")
        return message[4:]

    def call(self, command, type_name, member_name, instance_id, args, raw_data=None, raw_output_data_destination=None):
        encoded = json.dumps(list(args)).encode("utf-8")
        name = type_name.encode("utf-8")
        member = member_name.encode("utf-8")
        payload = (struct.pack("<H", len(name)) + name + struct.pack("<H", len(member)) + member +
                   struct.pack("<II", instance_id, len(encoded)) + encoded)
        # Raw buffers (bytearray, array.array, numpy arrays) travel unencoded after the parameters,
        # both ways.
        if raw_data is not None:
            payload += memoryview(raw_data).cast("B").tobytes()
        answer = self._request(command, payload)
        code, size = struct.unpack_from("<II", answer)
        value = json.loads(answer[8:8 + size].decode("utf-8")) if size else None
        if raw_output_data_destination is not None and code == 0:
            raw = answer[8 + size:]
            memoryview(raw_output_data_destination).cast("B")[:len(raw)] = raw
        if code != 0:
            result = _CALL_RESULTS[code] if code < len(_CALL_RESULTS) else str(code)
            message = value.get("message") if isinstance(value, dict) else value
            raise RemoteCallError("%s.%s: %s %s" % (type_name, member_name, result, message or ""))
        return value

    def close(self):
        self._request(_CMD_DISCONNECT, b"")

    def drop(self, instance_ids):
        with self._lock:
            self._send(_MSG_NOTIFICATION, _CMD_DROP_IDS, 0, struct.pack("<%dI" % len(instance_ids), *instance_ids))


_connection = None


def _connected():
    global _connection
    if _connection is None:
        _connection = _Connection()
        atexit.register(_disconnect)
    return _connection


def _disconnect():
    # The program counts a client that goes without saying so as a lost connection; objects
    # that go after it are not reported any more.
    global _connection
    try:
        _connection.close()
    except Exception:
        pass
    _connection = None


def _checked(value, check_return_type):
    if check_return_type is not None and value is not None and not isinstance(value, check_return_type):
        if not (check_return_type is float and isinstance(value, int)):
            raise RemoteCallError("unexpected return value %r" % (value,))
    return value


class CallRemote:
    @staticmethod
    def call_static(type_name, member_name, args, check_return_type=None, raw_data=None, raw_output_data_destination=None):
        return _checked(_connected().call(_CMD_STATIC_CALL, type_name, member_name, 0, args, raw_data, raw_output_data_destination), check_return_type)

    @staticmethod
    def call_on_object(instance_id, type_name, member_name, args, check_return_type=None, raw_data=None, raw_output_data_destination=None):
        return _checked(_connected().call(_CMD_OBJECT_CALL, type_name, member_name, instance_id, args, raw_data, raw_output_data_destination), check_return_type)


# The program keeps one id per object, however many Python objects stand for it: the id is
# reported gone when the last of those made here goes.
_holders = {}


def report_instance_created(instance_id):
    _holders[instance_id] = _holders.get(instance_id, 0) + 1


def report_instance_gone(instance_id):
    left = _holders.pop(instance_id, 1) - 1
    if left > 0:
        _holders[instance_id] = left
        return
    if _connection is not None:
        try:
            _connection.drop([instance_id])
        except Exception:
            pass


def create_instance_for(reference):
    # The program answers an object as [python type name, instance id]; id 0 is None.
    if reference is None or reference[1] == 0:
        return None
    type_name, instance_id = reference
    module_name, _, class_name = type_name.rpartition(".")
    module = importlib.import_module(module_name)
    instance = getattr(module, class_name)(instance_id)
    report_instance_created(instance_id)
    return instance
