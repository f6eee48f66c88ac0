#!/usr/bin/env python3
"""Stand-in for the program's update server; not the real one.

Serves the update manifest FILE (read on each request) over HTTP at any path ending in
PBIH_Update.xml; other paths get 404.
Usage: update.py --manifest FILE [--port N]  (0 = a free port; prints the port first)
"""
import argparse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body, code = b"not found", 404
        if self.path.split("?")[0].endswith("PBIH_Update.xml"):
            with open(self.server.manifest, "rb") as f:
                body, code = f.read(), 200
        self.send_response(code)
        self.send_header("Content-Type", "text/xml" if code == 200 else "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--manifest", required=True)
    a = ap.parse_args()
    srv = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    srv.manifest = a.manifest
    print(srv.server_address[1], flush=True)
    srv.serve_forever()
