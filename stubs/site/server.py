# Stand-in for the five property websites (no internet here): a small HTTP server that is used as
# the HTTP proxy, so the importers keep their own addresses. It answers each request with the page
# file kept beside it at <host>/<path>, with "@<query>" added when the address has a query and
# index.html for a path that ends in "/". A page file may begin with header lines and a blank line:
# "Location:" answers 302, "Need-Cookie: name=value" answers 403 unless the request sends that
# cookie, any other header is sent as it is. Soufun's pages go out in GB2312 with CRLF line ends.
# Usage: python3 server.py PORT
import http.server
import os
import sys
import urllib.parse

ROOT = os.path.dirname(os.path.abspath(__file__))


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        address = urllib.parse.urlsplit(self.path)
        host = address.hostname or self.headers.get("Host", "").split(":")[0]
        path = address.path + ("index.html" if address.path.endswith("/") else "")
        name = os.path.join(ROOT, host, path.lstrip("/")) + ("@" + address.query if address.query else "")
        if not os.path.isfile(name):
            return self.answer(404, [], "not found")
        with open(name, encoding="utf-8") as page:
            text = page.read()
        headers = []
        if not text.startswith("<"):
            head, _, text = text.partition("\n\n")
            headers = [line.split(": ", 1) for line in head.splitlines()]
        status = 200
        for key, value in headers:
            if key == "Location":
                status = 302
            if key == "Need-Cookie" and value not in self.headers.get("Cookie", ""):
                return self.answer(403, [], "login needed")
        headers = [h for h in headers if h[0] != "Need-Cookie"]
        if "soufun" in host:
            self.answer(status, headers, text.replace("\n", "\r\n"), "gb2312")
        else:
            self.answer(status, headers, text)

    def answer(self, status, headers, text, encoding="utf-8"):
        body = text.encode(encoding)
        self.send_response(status)
        for key, value in headers:
            self.send_header(key, value)
        self.send_header("Content-Type", "text/html; charset=" + encoding)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
