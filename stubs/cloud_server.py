#!/usr/bin/env python3
"""Stand-in for the cloud receipt service that TaldaVio talks to.

Serves the six routes that CloudRequests.cs calls, on 127.0.0.1, for one account given at its start,
and writes what it receives (receipt bytes, print images, print status) into a folder.
Usage: cloud_server.py PORT EMAIL PASSWORD FOLDER
"""
import base64
import binascii
import json
import os
import re
import sys
import uuid
from urllib.parse import unquote_plus
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, EMAIL, PASSWORD, FOLDER = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
RETAILER = {"session": uuid.uuid4().hex, "key": uuid.uuid4().hex, "name": "Retailer of " + EMAIL, "retailer_id": "R1"}
DEVICES = {}  # device_id -> device name


def safe_name(name):
    return re.sub(r"[^A-Za-z0-9._-]", "_", name)


def form(body):
    """Reads a form as an application/x-www-form-urlencoded body is read."""
    fields = {}
    for pair in body.split("&"):
        name, _, value = pair.partition("=")
        fields[name] = unquote_plus(value)
    return fields


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, result=None):
        body = json.dumps({"result": result} if code == 200 else {"error": {"message": "refused", "code": str(code)}})
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body.encode())

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        route = getattr(self, "route_" + self.path.strip("/").replace("/", "_"), None)
        code, result = 404, None
        try:
            if route:
                code, result = route(body)
        except (KeyError, TypeError, ValueError, binascii.Error):
            code, result = 400, None
        self.answer(code, result)

    def route_mobile(self, body):
        f = form(body)
        if f.get("email_address") != EMAIL or f.get("password") != PASSWORD:
            return 401, None
        return 200, RETAILER

    def known_retailer(self, f):
        return f.get("key") == RETAILER["key"] and f.get("session") == RETAILER["session"]

    def route_mobile_add(self, body):
        f = form(body)
        if not self.known_retailer(f):
            return 401, None
        device_id = "D%d" % (len(DEVICES) + 1)
        DEVICES[device_id] = "Device %d" % (len(DEVICES) + 1)
        return 200, {"name": DEVICES[device_id], "device_id": device_id, "session": uuid.uuid4().hex}

    def route_mobile_connect(self, body):
        f = form(body)
        if not self.known_retailer(f):
            return 401, None
        if f.get("device_id") not in DEVICES:
            return 404, None
        return 200, {"name": DEVICES[f["device_id"]], "session": uuid.uuid4().hex}

    def route_receipts(self, body):
        request = json.loads(body)
        source = request["SourceConfiguration"]
        fields = [request["PrinterConfiguration"][k] for k in ("Emulation", "CharacterCode", "Width")]
        fields += [request["AllReceiptsConfiguration"][k] for k in ("Key", "Session", "RetailerID", "DeviceID")]
        fields += [source["FileName"], source["Base64String"]]
        if any(v is None or v == "" for v in fields):
            return 400, None
        self.write(source["FileName"] + ".bin", base64.b64decode(source["Base64String"], validate=True))
        return 200, None

    def route_prints(self, body):
        f = form(body)
        fields = ("key", "session", "device_id", "retailer_id", "base64", "path", "encoding")
        if any(not f.get(k) for k in fields):
            return 400, None
        self.write(f["path"], base64.b64decode(f["base64"], validate=True))
        return 200, None

    def route_prints_act(self, body):
        f = form(body)
        fields = ("retailer_id", "device_id", "receipt_id")
        if any(not f.get(k) for k in fields):
            return 400, None
        with open(os.path.join(FOLDER, "status.txt"), "a") as log:
            log.write("%s %s %s\n" % tuple(f[k] for k in fields))
        return 200, None

    def write(self, name, data):
        with open(os.path.join(FOLDER, safe_name(name)), "wb") as out:
            out.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
