#!/usr/bin/env python3
"""Stand-in for the CEPService activation web service, a licence server that can't be had here.

It answers the three SOAP operations on 127.0.0.1 and always refuses, each with a WSErrors code,
and prints every request it gets: the operation and its arguments. A request that reaches it as an
HTTP proxy (an absolute address) must carry Basic proxy credentials: it asks for them with 407,
then prints the proxy user before the request.

Usage: licence_server.py [PORT]   (0 or none: a free port; the first line printed names it)
"""
import base64
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

# operation: (result type, WSErrors code)
REFUSALS = {
    "ActivateSoftware": ("int", -24),   # CodeNotFound
    "GetSoftware": ("string", -17),     # NoValidLicense
    "GetCertificate": ("string", -13),  # CouldNotLoadCertificate
}

RESPONSE = """<?xml version="1.0" encoding="utf-8"?>
<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
<soap:Body soap:encodingStyle="http://schemas.xmlsoap.org/soap/encoding/">
<tns:{0}Response xmlns:tns="tns"><result xsi:type="xsd:{1}">{2}</result></tns:{0}Response>
</soap:Body>
</soap:Envelope>"""


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path.startswith("http"):
            auth = self.headers.get("Proxy-Authorization", "")
            if not auth.startswith("Basic "):
                self.send_response(407)
                self.send_header("Proxy-Authenticate", 'Basic realm="licence stand-in"')
                self.send_header("Content-Length", "0")
                self.end_headers()
                return
            print("via proxy as " + base64.b64decode(auth[6:]).decode().split(":")[0], flush=True)
        call = ET.fromstring(body).find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
        operation = call.tag.split("}")[-1]
        print("%s(%s)" % (operation, ", ".join("%s=%s" % (a.tag, a.text or "") for a in call)), flush=True)
        answer = RESPONSE.format(operation, *REFUSALS[operation]).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)

    def log_message(self, format, *args):
        pass


server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print("listening on 127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
