#!/usr/bin/env python3
# Stand-in for the game's application server: answers each JSON-RPC 2.0 call posted to it, single
# or batched, in the envelope that the game's MilarelApiResponse reads (jsonrpc "2.0", the call's
# id, its params back as the result, an error object with code 0 and the server's UNIX time in
# seconds). HTTPS on 127.0.0.1 with a self-signed certificate that
# openssl makes at start. Prints each call and its answer. Usage: server.py PORT
import http.server
import json
import os
import ssl
import subprocess
import sys
import tempfile
import time


def answer(call):
    return {"jsonrpc": "2.0", "id": call.get("id"), "result": call.get("params"),
            "error": {"code": 0, "message": ""}, "timestamp": int(time.time())}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        print("call: " + body, flush=True)
        calls = json.loads(body)
        data = json.dumps([answer(c) for c in calls] if isinstance(calls, list) else answer(calls))
        print("answer: " + data, flush=True)
        out = data.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)


def main():
    port = int(sys.argv[1])
    with tempfile.TemporaryDirectory() as folder:
        cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1",
                        "-subj", "/CN=127.0.0.1", "-keyout", key, "-out", cert],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        server = http.server.HTTPServer(("127.0.0.1", port), Handler)
        server.socket = context.wrap_socket(server.socket, server_side=True)
        print("serving https://127.0.0.1:%d/api" % port, flush=True)
        server.serve_forever()


if __name__ == "__main__":
    main()
