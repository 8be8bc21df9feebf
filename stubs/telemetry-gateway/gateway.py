#!/usr/bin/env python3
"""Stand-in for the telemetry gateway, a server that can't be had here.

Serves HTTPS on 127.0.0.1:443 and takes POST /datacollection/v1/<device id>/events?domainid=<domain id>
with a JSON body: it appends the event as one line, the path, a space and the body, to the log file,
and answers 200. A body that is not JSON gets 400, any other path 404.
Usage: gateway.py LOG_FILE CERT_FILE KEY_FILE (gateway.sh starts it).
"""
import http.server
import json
import re
import ssl
import sys

LOG_FILE, CERT_FILE, KEY_FILE = sys.argv[1:4]
EVENTS_PATH = re.compile(r"/datacollection/v1/[^/?]+/events\?domainid=[^&/]+")


class CollectorHandler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not EVENTS_PATH.fullmatch(self.path):
            return self.answer(404)
        try:
            event = json.loads(body)
        except ValueError:
            return self.answer(400)
        with open(LOG_FILE, "a", encoding="utf-8") as log:
            log.write(self.path + " " + json.dumps(event) + "\n")
        self.answer(200)

    def answer(self, code):
        self.send_response(code)
        self.send_header("Content-Length", "0")
        self.end_headers()


server = http.server.ThreadingHTTPServer(("127.0.0.1", 443), CollectorHandler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(CERT_FILE, KEY_FILE)
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
