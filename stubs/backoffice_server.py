#!/usr/bin/env python3
"""Stand-in for the back-office server, for the tests only (the real server is not rebuilt).

Answers GET /resto/get_server_info.jsp on 127.0.0.1 with the name, edition, version and state
it was started with, in the server's reply format: a root "r" element with lower-case children.
Usage: backoffice_server.py PORT NAME EDITION VERSION STATE
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

port, name, edition, version, state = int(sys.argv[1]), *sys.argv[2:6]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path.split("?")[0] != "/resto/get_server_info.jsp":
            self.send_error(404)
            return
        fields = {"serverName": name, "edition": edition, "version": version, "computerName": "localhost",
                  "serverState": state, "protocol": "http", "serverAddr": "127.0.0.1",
                  "serverSubUrl": "/resto", "port": str(port), "isPresent": "true"}
        body = ('<?xml version="1.0" encoding="UTF-8"?>\n<r>'
                + "".join(f"<{k}>{escape(v)}</{k}>" for k, v in fields.items()) + "</r>").encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=UTF-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
