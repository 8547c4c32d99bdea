function [x, fval, exitflag] = SolveQCQP(X0, OP, OQ, QCIP, QCIQ, QCIR, QCII, QCEP, QCEQ, QCER, QCEI, LCIQ, LCIR, LCII, LCEQ, LCER, LCEI)
% SolveQCQP  Minimises 1/2*x'*OP*x + OQ*x subject to the quadratic constraints
%   1/2*xs'*QCIP{k}*xs + QCIQ{k}*xs + QCIR{k} <= 0   (xs = x(QCII{k}))
%   1/2*xs'*QCEP{k}*xs + QCEQ{k}*xs + QCER{k}  = 0   (xs = x(QCEI{k}))
% and the linear ones LCIQ{k}*x(LCII{k}) + LCIR{k} <= 0, LCEQ{k}*x(LCEI{k}) + LCER{k} = 0.
% x is a cell of scalars, one per variable; exitflag is 1 when solved, 0 when the
% iteration limit stopped it, -2 when a constraint stays violated, -3 otherwise.
n = numel(X0);
[Pi, Qi, Ri] = Assemble([QCIP, cell(size(LCIQ))], [QCIQ, LCIQ], [QCIR, LCIR], [QCII, LCII], n);
[Pe, Qe, Re] = Assemble([QCEP, cell(size(LCEQ))], [QCEQ, LCEQ], [QCER, LCER], [QCEI, LCEI], n);
% As fmincon copes with dependent equalities (a shared side stated from both shapes and again
% by a rule), only an independent subset at X0 is passed on: Octave's qp inside sqp needs a
% full row rank. All of them are checked at the end.
[Ps, Qs, Rs] = deal(Pe, Qe, Re);
if ~isempty(Re)
  [~, Rr, p] = qr(Jacobian(Pe, Qe, X0(:))', 0);
  keep = sort(p(abs(diag(Rr)) > 1e-6 * abs(Rr(1, 1))));
  [Ps, Qs, Rs] = deal(Pe(keep), Qe(keep, :), Re(keep));
end
phi = {@(x) 0.5 * x' * OP * x + OQ * x, @(x) OP * x + OQ(:)};
% sqp wants g(x) = 0 and h(x) >= 0, so the inequalities are negated.
g = [];
h = [];
if ~isempty(Rs)
  g = {@(x) Value(Ps, Qs, Rs, x), @(x) Jacobian(Ps, Qs, x)};
end
if ~isempty(Ri)
  h = {@(x) -Value(Pi, Qi, Ri, x), @(x) -Jacobian(Pi, Qi, x)};
end
[xs, fval, info] = sqp(X0(:), phi, g, h);
violation = 0;
if ~isempty(Re)
  violation = max(abs(Value(Pe, Qe, Re, xs)));
end
if ~isempty(Ri)
  violation = max([violation; Value(Pi, Qi, Ri, xs)]);
end
if violation > 1e-6
  exitflag = -2;
elseif info == 101 || info == 104
  % 104: the step has shrunk to nothing at a feasible point, so sqp stands still there.
  exitflag = 1;
elseif info == 103
  exitflag = 0;
else
  exitflag = -3;
end
x = num2cell(xs');
end

function [P, Q, R] = Assemble(Pc, Qc, Rc, Ic, n)
% Each constraint spread over all n variables: P{k} n-by-n, Q(k,:) and R(k).
m = numel(Qc);
P = cell(m, 1);
Q = zeros(m, n);
R = zeros(m, 1);
for k = 1:m
  idx = double(Ic{k}(:));
  P{k} = zeros(n);
  if ~isempty(Pc{k})
    P{k}(idx, idx) = Pc{k};
  end
  Q(k, :) = accumarray(idx, Qc{k}(:), [n 1])';
  R(k) = Rc{k};
end
end

function v = Value(P, Q, R, x)
v = Q * x + R;
for k = 1:numel(P)
  v(k) = v(k) + 0.5 * x' * P{k} * x;
end
end

function J = Jacobian(P, Q, x)
J = Q;
for k = 1:numel(P)
  J(k, :) = J(k, :) + (P{k} * x)';
end
% sqp starts each step's qp from its iterate, so qp runs its own LP for a feasible start (see SolveQP),
% and glpk looped for ever on it where the rows hold float noise (a right angle's cosine of 4e-8 for 0):
% a coefficient under 1e-6 of its row's largest is set to 0. The check takes Value.
J(abs(J) < 1e-6 * max(abs(J), [], 2)) = 0;
end
