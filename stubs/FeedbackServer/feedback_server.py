#!/usr/bin/env python3
# Stand-in for the crash-report feedback server that CrashReportDialog posts to.
# Listens on 127.0.0.1, stores every POST body as report-N.xml in a folder and answers 200 OK;
# a POST to a path containing "fail" answers 500, so a failing submit can be tried.
# Usage: feedback_server.py PORT FOLDER
import http.server, os, sys

port, folder = int(sys.argv[1]), sys.argv[2]
os.makedirs(folder, exist_ok=True)

class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if "fail" in self.path:
            self.send_response(500, "Report refused")
            self.end_headers()
            return
        name = os.path.join(folder, "report-%d.xml" % len(os.listdir(folder)))
        with open(name, "wb") as f:
            f.write(body)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(b"OK")

http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
