#!/usr/bin/env python3
"""Stand-in for the log-upload server that PelveTix posts to
(https://upload.<server_name>.<server_grid>/external/logupload?...&file-name=<name>).

A small HTTPS server on loopback: it checks what a server would check (POST, path
/external/logupload, an authorization header, a file-name), stores the request body
under its file-name in the store folder and answers 200. Anything else gets 4xx.

    python3 logupload_server.py --cert cert.pem --key key.pem --store ./received [--port 443]
"""
import argparse
import os
import ssl
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class LogUploadHandler(BaseHTTPRequestHandler):
    store = "."

    def answer(self, status, text):
        body = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.answer(405, "method not allowed")

    def do_POST(self):
        url = urlsplit(self.path)
        length = int(self.headers.get("Content-Length", 0))
        body = self.rfile.read(length)
        if url.path != "/external/logupload":
            return self.answer(404, "not found")
        if not self.headers.get("authorization"):
            return self.answer(401, "authorization missing")
        name = parse_qs(url.query).get("file-name", [""])[0]
        if not name or os.path.basename(name) != name:
            return self.answer(400, "file-name missing or invalid")
        with open(os.path.join(self.store, name), "wb") as received:
            received.write(body)
        self.answer(200, "uploaded " + name)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=443)
    parser.add_argument("--cert", required=True)
    parser.add_argument("--key", required=True)
    parser.add_argument("--store", default="received")
    args = parser.parse_args()
    os.makedirs(args.store, exist_ok=True)
    LogUploadHandler.store = args.store
    server = ThreadingHTTPServer((args.host, args.port), LogUploadHandler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(args.cert, args.key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("log-upload stand-in on https://%s:%d, storing in %s" % (args.host, args.port, args.store), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
